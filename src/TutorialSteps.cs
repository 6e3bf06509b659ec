/*
 * Records tutorial progress as bit flags, so several finished steps combine into one value. None
 * is 0.
 */
using System;

[Flags]
public enum TutorialSteps
{
	None = 0,
	FinishedTutorialRace = 1 << 0,
	FirstClickedCity = 1 << 1,
	FirstGoldCity = 1 << 2,
	FirstBonusCity = 1 << 3,
	ProScoreTutorial = 1 << 4
}
