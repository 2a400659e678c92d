/// <summary>
/// Declares enums for ad placement, card arrangement, card backs, card state, deck types, game
/// modes, API calls, login kind, match and panel status, suit colour and turn direction. None sets
/// explicit values, so each member's integer is its position starting at zero.
/// </summary>
public enum AdPosition {
	TOP_LEFT,
	TOP_RIGHT,
	TOP_CENTER,
	BOTTOM_LEFT,
	BOTTOM_RIGHT,
	BOTTOM_CENTER,
	LEFT,
	RIGHT
}

public enum ArrangementType {
	STACK,
	VERTICAL_TOP,
	VERTICAL_BOTTOM,
	HORIZONTAL_LEFT,
	HORIZONTAL_RIGHT
}

public enum BacksideColor {
	RED,
	BLUE
}

public enum BacksideType {
	TYPE_1,
	TYPE_2,
	TYPE_3,
	TYPE_4,
	TYPE_5,
	TYPE_6
}

public enum CardState {
	IDLE,
	MOVING,
	SHIFTING
}

public enum DeckType {
	FRANCESE_40,
	FRANCESE_52,
	FRANCESE_54,
	NAPOLETANE
}

public enum DordaNixApiType {
	STATO_STANZA,
	MOSSA
}

public enum GameModes {
	SINGLEPLAYER,
	MULTIPLAYER
}

public enum Orientation {
	BACKSIDE,
	FRONSIDE
}

public enum PlayerPanelStatus {
	NewGame,
	WaitingPlayers,
	StartingGame
}

public enum StatiPartita {
	CREATA,
	IN_CORSO
}

public enum SuitColorType {
	RED,
	BLACK
}

public enum TipoLogin {
	FACEBOOK,
	DORDANIX
}

public enum TurnDirection {
	HORIZONTAL,
	VERTICAL
}
