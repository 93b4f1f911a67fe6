/// <summary>
/// Lists four clothing kinds, numbered 0 to 3, so Hats is the default value.
/// </summary>
public enum ClothingType
{
	Hats,
	Shirts,
	Pants,
	Shoes
}
