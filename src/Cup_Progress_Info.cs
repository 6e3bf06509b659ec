/// <summary>
/// Holds counters for one cup's results: placings, pro scores, unlocked cars and upgrades, and
/// fuel. It derives a weighted trophy ratio from the placings. TotalProgress sums several cups
/// field by field and checks whether every race was won and every pro score earned.
/// </summary>
public class CupProgress
{
    public int RaceCount;
    public int FirstPlaces;
    public int SecondPlaces;
    public int ThirdPlaces;
    public int FourthPlaces;
    public int FifthPlaces;

    public int ProScores;
    public int ProScoreTotal;

    public int CarsUnlocked;
    public int CarsTotal;

    public int UpgradesUnlocked;
    public int UpgradesTotal;

    public int FuelRemaining;
    public int FuelTotal;

    public int QualifiedRaceCount
    {
        get { return FirstPlaces + SecondPlaces + ThirdPlaces + FourthPlaces + FifthPlaces; }
    }

    public float CalculateTrophyRatio()
    {
        // Placings weigh 1, 0.8, 0.6, 0.4 and 0.2; e.g. 2 firsts and 1 third over 4 races give (2
        // + 0.6) / 4 = 0.65. With RaceCount 0 the float division yields NaN or infinity rather
        // than throwing.
        float progress = FirstPlaces;
        progress += SecondPlaces * 0.8f;
        progress += ThirdPlaces * 0.6f;
        progress += FourthPlaces * 0.4f;
        progress += FifthPlaces * 0.2f;

        return progress / RaceCount;
    }
}

public class TotalProgress : CupProgress
{
    public void AddProgress(CupProgress p_progress)
    {
        RaceCount += p_progress.RaceCount;
        FirstPlaces += p_progress.FirstPlaces;
        SecondPlaces += p_progress.SecondPlaces;
        ThirdPlaces += p_progress.ThirdPlaces;
        FourthPlaces += p_progress.FourthPlaces;
        FifthPlaces += p_progress.FifthPlaces;
        ProScores += p_progress.ProScores;
        ProScoreTotal += p_progress.ProScoreTotal;
        CarsUnlocked += p_progress.CarsUnlocked;
        CarsTotal += p_progress.CarsTotal;
        UpgradesUnlocked += p_progress.UpgradesUnlocked;
        UpgradesTotal += p_progress.UpgradesTotal;
        FuelRemaining += p_progress.FuelRemaining;
        FuelTotal += p_progress.FuelTotal;
    }

    public bool HasAllGoldenAndProScores()
    {
        // Also true when both pairs are zero, as for a newly created total.
        return FirstPlaces == RaceCount && ProScores == ProScoreTotal;
    }
}
