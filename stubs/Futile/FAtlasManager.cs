// Stand-in for Futile's atlases (FAtlasManager, FAtlas, FAtlasElement, FSpriteAnimManager): no atlas data ships with the game, so every image is a blank placeholder element made on its first request.
using System.Collections.Generic;
using UnityEngine;

public class FAtlasElement
{
	public string Name;
	public FAtlas Atlas;
	public Vector2 sourceSize;
	public Rect uvRect;
	public Vector2 uvTopLeft;
	public Vector2 uvTopRight;
	public Vector2 uvBottomRight;
	public Vector2 uvBottomLeft;

	public FAtlasElement(string name, FAtlas atlas, Vector2 size, Rect uv)
	{
		Name = name;
		Atlas = atlas;
		sourceSize = size;
		uvRect = uv;
		uvTopLeft = new Vector2(uv.xMin, uv.yMax);
		uvTopRight = new Vector2(uv.xMax, uv.yMax);
		uvBottomRight = new Vector2(uv.xMax, uv.yMin);
		uvBottomLeft = new Vector2(uv.xMin, uv.yMin);
	}
}

public class FAtlas
{
	public string Name;
	public Texture Texture;
	public List<FAtlasElement> Elements = new List<FAtlasElement>();

	public FAtlas(string name, Texture texture)
	{
		Name = name;
		Texture = texture;
	}
}

public class FAtlasManager
{
	public const float cPlaceholderSize = 64.0f;
	public const string cPlaceholderAtlasName = "Placeholders";

	protected Dictionary<string, FAtlas> mAtlases = new Dictionary<string, FAtlas>();
	protected Dictionary<string, FAtlasElement> mElements = new Dictionary<string, FAtlasElement>();
	protected FAtlas mPlaceholderAtlas;

	public bool FontsLoaded { get; protected set; }

	public FAtlas LoadAtlas(string atlasPath)
	{
		return ActuallyLoadAtlasOrImage(atlasPath, atlasPath, atlasPath, null);
	}

	// an image (dataPath null) becomes an atlas of one element with the image's name
	public FAtlas ActuallyLoadAtlasOrImage(string name, string imagePath, string dataPath, string infoPath)
	{
		FAtlas atlas;
		if (mAtlases.TryGetValue(name, out atlas))
		{
			return atlas;
		}
		Texture texture = Resources.Load(imagePath, typeof(Texture2D)) as Texture;
		if (texture == null)
		{
			texture = new Texture2D((int)cPlaceholderSize, (int)cPlaceholderSize);
		}
		atlas = new FAtlas(name, texture);
		mAtlases[name] = atlas;
		if (dataPath == null)
		{
			AddElement(atlas, name, new Vector2(cPlaceholderSize, cPlaceholderSize));
		}
		return atlas;
	}

	public FAtlas LoadImage(string imagePath)
	{
		return ActuallyLoadAtlasOrImage(imagePath, imagePath, null, null);
	}

	public FAtlas LoadAtlasFromTexture(string name, Texture texture)
	{
		UnloadAtlas(name);
		FAtlas atlas = new FAtlas(name, texture);
		mAtlases[name] = atlas;
		AddElement(atlas, name, new Vector2(texture.width, texture.height));
		return atlas;
	}

	public void UnloadAtlas(string name)
	{
		FAtlas atlas;
		if (!mAtlases.TryGetValue(name, out atlas))
		{
			return;
		}
		mAtlases.Remove(name);
		for (int i = 0; i < atlas.Elements.Count; i++)
		{
			mElements.Remove(atlas.Elements[i].Name);
		}
	}

	// text is measured with a fixed glyph size (FLabel), so any font style name can be used once fonts are loaded
	public void LoadFonts()
	{
		FontsLoaded = true;
	}

	public bool DoesContainElementWithName(string name)
	{
		return name != null && mElements.ContainsKey(name);
	}

	public FAtlasElement GetElementWithName(string name, bool createIfMissing = true)
	{
		FAtlasElement element;
		if (name != null && mElements.TryGetValue(name, out element))
		{
			return element;
		}
		if (!createIfMissing || name == null)
		{
			return null;
		}
		if (mPlaceholderAtlas == null)
		{
			mPlaceholderAtlas = new FAtlas(cPlaceholderAtlasName, new Texture2D((int)cPlaceholderSize, (int)cPlaceholderSize));
		}
		return AddElement(mPlaceholderAtlas, name, new Vector2(cPlaceholderSize, cPlaceholderSize));
	}

	protected FAtlasElement AddElement(FAtlas atlas, string name, Vector2 size)
	{
		FAtlasElement element = new FAtlasElement(name, atlas, size, new Rect(0, 0, 1, 1));
		atlas.Elements.Add(element);
		mElements[name] = element;
		return element;
	}
}

public class FSpriteAnimManager
{
	protected Dictionary<string, string> mAnimFiles = new Dictionary<string, string>();

	// keeps the text of an animation file found under Resources; returns false if there is none
	public bool LoadAnimFile(string path)
	{
		TextAsset asset = Resources.Load(path, typeof(TextAsset)) as TextAsset;
		if (asset == null)
		{
			return false;
		}
		mAnimFiles[path] = asset.text;
		return true;
	}
}
