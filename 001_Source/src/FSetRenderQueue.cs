using UnityEngine;

public class FSetRenderQueue : MonoBehaviour
{
	/// <summary>
	/// This queue is pushed onto every material under this object, overwriting any other value each
	/// frame.
	/// </summary>
	public int RenderQueue = 4000;
	
	// Update is called once per frame
	public void Update ()
	{
		// Ack....in editor mode need to do this every frame as prefabs re-save?
		this.gameObject.SetMaterialRenderQueueRecursive(RenderQueue, -1);
	}
}
