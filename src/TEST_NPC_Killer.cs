/*
 * Persistent singleton that collects NpcPlayer objects and lets any caller destroy them through
 * the static KillAllNPCS.
 */
using System.Collections.Generic;
using UnityEngine;
using Dalmelix.Gameplay.NPC;
using UnityEngine.SceneManagement;

public class TEST_NPC_Killer : MonoBehaviour
{
    public static TEST_NPC_Killer Instance;

    public List <GameObject> npcsToKill = new List <GameObject>();

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            
            // A list filled in the inspector is kept; an empty one is gathered from the scene.
            if (npcsToKill.Count <= 0)
            {
                GetAllNPCS();
            }
            
                
        }
        else
        {
            Destroy(gameObject);
        }

    }

    public void GetAllNPCS()
    {

        // Clearing first stops repeated calls from adding the same NPC twice.
        npcsToKill.Clear();
        foreach (NpcPlayer npc in GameObject.FindObjectsOfType<NpcPlayer>())
        {
            if (npc.gameObject.activeInHierarchy) npcsToKill.Add(npc.gameObject);
        }
    }

    public static void KillAllNPCS()
    {
        if (Instance == null) return;

        foreach (var npc in Instance.npcsToKill)
        {
            // Unity's null check also skips NPCs already destroyed elsewhere.
            if (npc != null)
                Destroy(npc);
        }


        // Clearing afterwards makes a second call a no-op until the list is refilled.
        Instance.npcsToKill.Clear();
    }
}
