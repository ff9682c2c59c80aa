/*
 * Named constants for the audio layer: music tracks, a playlist, ambient loops, sound effects, the
 * modes for picking sub-items, and whether a sub-item is a clip or an item.
 */
using UnityEngine;

public enum EMusics
{
	Game,
	Main,
	Begin,
	Feature,
	Win,
}

public enum EPlaylist
{
	InGameLoop,
}


public enum EAmbientSounds
{
	Birds,
	Church,
	Peasants,
	River,
	Roads,
}

public enum ESFXs
{
	ChatOpen,
	Click,
	CompleteCity,
	CompleteCloister,
	CompleteRoad,
	Error,
	Eye,
	LowClock,
	MeeplePlaced,
	OptionsOpen,
	PlayerTurn,
	PointsScored,
	TilePlaced,
	Transition,
	Validation,
	GameBegins,
	FeatureCompleted,
	ResultScreenWinner
}

public enum AudioPickSubItemMode
{
	/// <summary>
	/// Zero, so a default-initialized mode is Disabled.
	/// </summary>
	Disabled = 0,
	Random,
	RandomNotSameTwice,
	Sequence,
	SequenceWithRandomStart,
	AllSimultaneously,
	TwoSimultaneously,
	StartLoopSequenceWithFirst,
	RandomNotSameTwiceOddsEvens,
}

public enum AudioSubItemType
{
	Clip,
	Item,
}
