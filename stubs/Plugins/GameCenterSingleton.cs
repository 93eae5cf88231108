// Stand-in for the game-centre sign-in plugin: one instance, whose start-up is printed.
using UnityEngine;

public class GameCenterSingleton
{
    static GameCenterSingleton instance = new GameCenterSingleton();
    public static GameCenterSingleton Instance { get { return instance; } }
    public void Initialize() { EngineLoop.output("services: game center initialize"); }
}
