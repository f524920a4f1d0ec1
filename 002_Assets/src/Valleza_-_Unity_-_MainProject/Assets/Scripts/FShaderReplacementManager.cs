/*
 * Builds a map from shader name to shader out of an XML asset; Init can run again because it
 * clears the map first.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

namespace Valleza.KnowledgeBase
{
	// shader name -> the shader used in its place on this device, from Data/ShaderReplacements (nothing is drawn here)
	public class FShaderReplacementManager
	{
		protected Dictionary<string, Shader> mReplacements = new Dictionary<string, Shader>();

		public void Init()
		{
			mReplacements.Clear();
			XmlElement root = FUtil.LoadXmlAsset("Data/ShaderReplacements");
			if (root == null)
			{
				return;
			}
			foreach (XmlNode node in root.ChildNodes)
			{
				XmlElement element = node as XmlElement;
				if (element == null)
				{
					continue;
				}
				string shaderName = element.GetAttrib("Shader", string.Empty);
				string replacementName = element.GetAttrib("With", string.Empty);
				if (!shaderName.Valid() || !replacementName.Valid())
				{
					Debug.LogWarning("FShaderReplacementManager: entry needs Shader and With: " + element.OuterXml);
					continue;
				}
				// A later entry for the same Shader name overwrites an earlier one; Shader.Find
				// returns null for an unknown replacement name, and that null is stored.
				mReplacements[shaderName] = Shader.Find(replacementName);
			}
		}
	}
}
