using UniRx;

/// <summary>
/// The player's settings; VSharedPreferences loads them and saves each change.
/// </summary>
public static class Preferences {
    public static BoolReactiveProperty soundEnabled;
    public static BoolReactiveProperty vibrationEnabled;
    public static BoolReactiveProperty cameraEnabled;
}
