/*
 * Enums for NPC animation: the overall animation state, and which vehicle's sitting pose to use.
 */
namespace Dalmelix.Gameplay.NPC
{
	public enum NpcAnimationState
	{
		Idle,
		Walking,
		Sitting,
		Dazed,
		Blackout,
		Chilling
	}

	public enum NpcAnimationSitting
	{
		/// <summary>
		/// -1 means no vehicle; the vehicle values count up from 0.
		/// </summary>
		None = -1,
	    FIAT_125 = 0,
	    FIAT_126 = 1,
	    Cinq = 2,
	    Polonez = 3,
	    Ursus = 4,
	    Nysa = 5,
	    Zuk = 6,
	}
}
