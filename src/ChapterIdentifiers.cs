/// <summary>
/// Chapter ids.
/// </summary>
public enum ChapterIdentifiers
{
	PROLOGUE = 0,
	CHAPTER1 = 1,
	CHAPTER2 = 2,
	CHAPTER3 = 3,
	BONUS = 5,
	HILL = 6,
}
