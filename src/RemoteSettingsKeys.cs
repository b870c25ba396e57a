/// <summary>
/// Holds the string keys used to look up values through RemoteSettings, so readers share one
/// spelling per setting. Each constant's value matches its own name. SwapLayerGradients reads
/// FadeLayerOpacity with RemoteSettings.GetFloat and a 0.25 fallback, and uses it as the alpha of
/// the fade layer's black colour, both on wake and on each remote settings update.
/// </summary>
public class RemoteSettingsKeys
{
    /// <summary>
    /// Arcade and quest modes get their own key here and in the speed groups below.
    /// </summary>
    public const string ArcadeForcedAdEvery = "ArcadeForcedAdEvery";
    public const string QuestForcedAdEvery = "QuestForcedAdEvery";

    public const string EarnCoinsAmount = "EarnCoinsAmount";

    public const string BannerSize = "BannerSize";

    public const string JigsawBitShakeIntensity = "JigsawBitShakeIntensity";

    public const string LevelTimeOverride = "LevelTimeOverride";

    public const string ObjectiveTimeRemaining = "ObjectiveTimeRemaining";

    public const string PowerupLifetime = "PowerupLifetime";
    public const string PowerupMaxTime = "PowerupMaxTime";
    public const string PowerupMinTime = "PowerupMinTime";
    public const string RagePowerupMaxScale = "RagePowerupMaxScale";
    public const string RagePowerupMinScale = "RagePowerupMinScale";
    public const string SpeedPowerupMultiplier = "SpeedPowerupMultiplier";
    public const string FruitRespawnDelay = "FruitRespawnDelay";
    public const string FreeGatchaTime = "FreeGatchaTime";

    public const string FadeLayerOpacity = "FadeLayerOpacity";

    public const string PlayerScale = "PlayerScale";

    /// <summary>
    /// Player and enemy speeds each come as a triple of base, increment and increment-every keys,
    /// once per mode; the coin thief has only a base and an increment.
    /// </summary>
    public const string PlayerArcadeSpeed = "PlayerArcadeSpeed";
    public const string PlayerArcadeSpeedIncrement = "PlayerArcadeSpeedIncrement";
    public const string PlayerArcadeSpeedIncrementEvery = "PlayerArcadeSpeedIncrementEvery";

    public const string PlayerQuestSpeed = "PlayerQuestSpeed";
    public const string PlayerQuestSpeedIncrement = "PlayerQuestSpeedIncrement";
    public const string PlayerQuestSpeedIncrementEvery = "PlayerQuestSpeedIncrementEvery";

    public const string EnemyScale = "EnemyScale";

    public const string EnemyArcadeSpeed = "EnemyArcadeSpeed";
    public const string EnemyArcadeSpeedIncrement = "EnemyArcadeSpeedIncrement";
    public const string EnemyArcadeSpeedIncrementEvery = "EnemyArcadeSpeedIncrementEvery";

    public const string EnemyQuestSpeed = "EnemyQuestSpeed";
    public const string EnemyQuestSpeedIncrement = "EnemyQuestSpeedIncrement";
    public const string EnemyQuestSpeedIncrementEvery = "EnemyQuestSpeedIncrementEvery";

    public const string CoinThiefSpeed = "CoinThiefSpeed";
    public const string CoinThiefSpeedIncrement = "CoinThiefSpeedIncrement";

    public const string FlyingEnemySpeed = "FlyingEnemySpeed";

    public const string NTPHost = "NTPHost";
    public const string NTPPort = "NTPPort";
}
