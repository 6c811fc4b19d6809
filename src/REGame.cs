/*
 * Layer numbers shared by the game's physics queries: walls are on CollisionLayer, floors and other
 * static level geometry on StaticObjectsLayer.
 */
public class REGame
{
	public const int CollisionLayer = 8;
	public const int StaticObjectsLayer = 9;
}
