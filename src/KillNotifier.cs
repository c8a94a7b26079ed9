/*
 * Static kill event; the empty default handler lets it fire without subscribers.
 */
using UnityEngine;

public static class KillNotifier
{
    public static event System.EventHandler onEnemyKilled = delegate { };
    public static void enemyKilled()
    {
        onEnemyKilled(null, new System.EventArgs());
    }
}
