/*
 * Asset holding a list of prefab entries, each with an icon, an id and a description; each entry
 * takes its name from its prefab.
 */
using UnityEngine;
using System;

public class ObjectDatabase : ScriptableObject
{

    [Serializable]
    public class CustomObject
    {
        /// <summary>
        /// Gives an empty string when no prefab is assigned.
        /// </summary>
        public string name
        {
            get
            {
                if (prefab == null)
                {
                    return string.Empty;
                }
                return prefab.name;
            }
        }
        public GameObject prefab;
        public Sprite icon;
        public int id;

        [TextArea(7,7)]
        public string description;
    }

        public CustomObject[] objects;
    
}
