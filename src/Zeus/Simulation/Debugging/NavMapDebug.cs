/*
 * Chooses the ground or flight navigation map through GetNavMap, scans its heat array once for the
 * largest value, then paints every texture pixel from the matching cell and uploads the result
 * with Apply. The caller owns the texture. Its width is used as the row stride, so it has to match
 * the map's layout.
 */
using UnityEngine;
using Zeus.Messaging;
using Zeus.Simulation.Navigation;

namespace Zeus.Simulation.Debugging
{
    /// <summary>
    /// Debug view of the client's navigation maps: picks the map an overlay shows and paints its heat into the
    /// battle's overlay texture (one pixel per cell, hot = far from the objectives, blocked = black).
    /// </summary>
    public static class NavMapDebug
    {
        public enum HeatMapOverlayMode
        {
            None,
            GroundHeat,
            FlightHeat
        }

        public static NavigationMap GetNavMap(HeatMapOverlayMode overlayMode, ClientState state, Faction faction)
        {
            // Only FlightHeat requests the flight map. GroundHeat, or None if it is passed here,
            // gets the ground map.
            return state.GetNavMap(faction, overlayMode == HeatMapOverlayMode.FlightHeat);
        }

        public static void WriteToTexture(Texture2D texture, ClientState state, Faction faction, HeatMapOverlayMode overlayMode)
        {
            if (texture == null || overlayMode == HeatMapOverlayMode.None)
            {
                return;
            }

            NavigationMap navMap = GetNavMap(overlayMode, state, faction);
            int[] heat = navMap.HeatMap;
            // Starting at 1 keeps the division below from ever dividing by zero when the map holds
            // no positive values.
            int max = 1;
            foreach (int value in heat)
            {
                if (value > max)
                {
                    max = value;
                }
            }

            int width = texture.width;
            int height = texture.height;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int index = y * width + x;
                    // A texture larger than the heat array leaves its extra pixels as they were.
                    if (index >= heat.Length)
                    {
                        continue;
                    }

                    int value = heat[index];
                    Color color;
                    if (value == NavigationMap.Blocked)
                    {
                        color = Color.black;
                    }
                    else if (value == NavigationMap.Empty)
                    {
                        color = Color.clear;
                    }
                    else
                    {
                        // With max 200 and a value of 50, t is 0.25, giving (0.25, 0.75, 0, 0.5).
                        // Low values are green, high values are red, and both are half
                        // transparent.
                        float t = (float)value / max;
                        color = new Color(t, 1f - t, 0f, 0.5f);
                    }
                    texture.SetPixel(x, y, color);
                }
            }
            // SetPixel changes only the CPU copy. Apply uploads every changed pixel at once.
            texture.Apply();
        }
    }
}
