/// <summary>
/// Shared enumerations for game mode and state, causes of death, challenge kinds, pickup and zone
/// status, map fold-outs, and advert types and results. ChallengeManager acts only in
/// GameState.Normal.
/// </summary>
public enum GameMode
{
	Normal,
	Endless
}

public enum GameState
{
	LevelWaitBeforeStartSequence,
	LevelStartSequence,
	ReadyToStart,
	Normal,
	DeathSequence,
	SuckToEndMarkerSequence,
	LevelEndSequence
}

public enum CauseOfDeath
{
	HitSurfaceHard,
	HitSurfaceHardWhenDazed,
	DeathZone,
	Crushed,
	HitHardByObject,
	Avalanche,
	Exploded,
	PouncedOnByCat,
	KilledByCatHangingOn,
	SelfExploded,
	OutOfLevelBounds,
	ExceededMaxTemperature,
	ChallengeFailed
}

public enum ChallengeType
{
	/// <summary>
	/// None is the zero value, so every newly built Challenge starts with this type.
	/// </summary>
	None,
	Timed,
	Injury
}

public enum PickupState
{
	NotCollected,
	Collected
}

public enum ZoneStatus
{
	Playable,
	Inaccessible
}

public enum FoldOutType
{
	EndlessModeInaccessible,
	ZoneInfo
}

public enum AdType
{
	CoinsAdded,
	CoinsMultiplied,
	Resurrect,
	Interstitial
}

public enum AdResult
{
	Watched,
	Skipped,
	FailedAdAlreadyPlaying,
	FailedNoAdsAvailable,
	FailedNoInternet,
	FailedServerResponseFailed,
	FailedPlacementLimitReached,
	FailedUnknownReason
}
