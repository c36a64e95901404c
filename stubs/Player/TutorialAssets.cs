// The tutorial's assets: its steps (TutorialStep ScriptableObjects, in order) and the bots of its battles
// (TutorialBotDescription) were asset files; data/Tutorial.json holds their settings. Each entry is made with
// ScriptableObject.CreateInstance and filled with JsonUtility.FromJsonOverwrite, as the engine loads an asset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using Tutorial;
using UnityEngine;

namespace Player
{
    public static class TutorialAssets
    {
        public static TutorialStep[] LoadSteps(string path)
        {
            using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path));
            var bots = new Dictionary<string, TutorialBotDescription>();
            foreach (JsonElement entry in doc.RootElement.GetProperty("Bots").EnumerateArray())
            {
                var bot = ScriptableObject.CreateInstance<TutorialBotDescription>();
                JsonUtility.FromJsonOverwrite(entry.GetRawText(), bot);
                bot.name = entry.GetProperty("Name").GetString();
                bots[bot.name] = bot;
            }

            var steps = new List<TutorialStep>();
            foreach (JsonElement entry in doc.RootElement.GetProperty("Steps").EnumerateArray())
            {
                string typeName = entry.GetProperty("Type").GetString();
                Type type = typeof(TutorialController).Assembly.GetType(typeName);
                if (type == null || !typeof(TutorialStep).IsAssignableFrom(type))
                {
                    throw new InvalidDataException("Tutorial.json: no step type " + typeName);
                }
                var step = (TutorialStep)ScriptableObject.CreateInstance(type);
                JsonUtility.FromJsonOverwrite(entry.GetRawText(), step);
                // The popup the popup step launches (a field of the abstract popup type): the name entry.
                if (step is TutorialStepPopup popupStep)
                {
                    popupStep.PopupPrefab = Resources.Load<NameEntryPopup>("UIScreensTemp/Popup/NameEntryPopup");
                }
                LinkPrefabs(step);
                step.name = typeName;
                if (entry.TryGetProperty("Bot", out JsonElement botName) && step is GameplayTutorialStep gameplayStep)
                {
                    gameplayStep.botDescripion = bots[botName.GetString()];
                }
                steps.Add(step);
            }
            return steps.ToArray();
        }

        /// <summary>A step's prefab references (pointers, markers, popups) are blank placeholder prefabs.</summary>
        private static void LinkPrefabs(TutorialStep step)
        {
            for (Type type = step.GetType(); type != typeof(ScriptableObject); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool serialized = field.IsPublic || field.IsDefined(typeof(SerializeField), false);
                    bool prefab = field.FieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(field.FieldType);
                    if (serialized && prefab && field.GetValue(step) as UnityEngine.Object == null)
                    {
                        field.SetValue(step, Resources.Load("Tutorial/" + type.Name + "/" + field.Name, field.FieldType));
                    }
                }
            }
        }
    }
}
