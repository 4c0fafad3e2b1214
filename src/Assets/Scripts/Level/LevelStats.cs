/*
 * Plain per-level figures: stars, float play time, score and hints used.
 */
namespace Assets.Scripts.Level
{
	public struct LevelStats
	{
		public int Stars;
		public float PlayTime;
		public int Score;
		public int HintUsed;
	}
}
