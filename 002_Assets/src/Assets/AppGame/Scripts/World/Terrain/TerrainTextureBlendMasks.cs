// Blend mask shapes for a terrain tile drawn over a lower terrain type: which corners and edges of the
// tile its neighbours of the upper type cover (see FTerrainTextureBuilder.DetermineTextureMaskAndRotation).
// The names are the Type values of <MaskType> in a terrain blend set.
public enum TerrainTextureBlendMasks
{
	MaskNone = 0,
	Mask1Corner,
	Mask2CornersAdj,
	Mask2CornersOpp,
	Mask3Corners,
	Mask4Corners,
	Mask1Edge,
	Mask1Edge1Corner,
	Mask1Edge2Corners,
	Mask2EdgesAdj,
	Mask2EdgesAdj1Corner,
	Mask2EdgesOpp,
	Mask3Edges,
	Mask4Edges,
	MaskAll
}
