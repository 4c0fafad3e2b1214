namespace Assets.Scripts.Level
{
    /// <summary>
    /// Represents level play mode
    /// </summary>
	public enum LevelMode
	{
		/// <summary>
		/// Day is 0, so an unset LevelMode field reads as Day.
		/// </summary>
		Day = 0,

		Night = 1
	}
}
