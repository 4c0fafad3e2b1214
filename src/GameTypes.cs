/// <summary>
/// Small game-wide enums for animation direction, app language, day/night layers, bookmark kinds
/// and fade direction.
/// </summary>
[System.Serializable]
public enum AnimPlayMode
{
	FORWARD = 0,
	REVERSE = 1
}

public enum AppLang
{
	en = 0,
	ru = 1,
	de = 2,
	fr = 3,
	it = 4,
	es = 5,
	ko = 6,
	jp = 7,
	ch = 8,
	ch_tr = 9,
	tr = 10,
	pt = 11
}

public enum BinderLayer
{
	Day = 0,
	Night = 1,
	Both = 2
}

public enum BookmarkType
{
	Moving = 0,
	Rotating = 1
}

public enum FadeType
{
	IN = 0,
	OUT = 1
}
