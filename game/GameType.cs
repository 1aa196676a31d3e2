/// <summary>
/// The game modes, numbered as MenuManager.OpenNewGameContainer's argument (the menu's mode buttons
/// stand in another order): Traditional draws from a boneyard, Block has none, All Fives scores the
/// open ends.
/// </summary>
public enum GameType
{
	Traditional = 0,
	BlockGame = 1,
	AllFives = 2
}
