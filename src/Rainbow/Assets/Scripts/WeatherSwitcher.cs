/*
 * Applies a weather preset to a track scene. It finds the weather's position in the Weather list
 * and uses that index into the parallel lists for fog, skybox, track materials, lightmaps and
 * contrast factors. ApplyWeather sets fog and camera clearing, assigns the skybox, walks
 * TrackGeo's whole hierarchy to replace renderer materials, and then updates WorldMaterial. The
 * loadResources flag picks both the track material variant and whether WorldMaterial switches to
 * the Mobile/Diffuse shader. SwitchLightmaps swaps the scene's first lightmap and unloads the
 * other weather lightmaps.
 */
using System.Collections.Generic;
using App.Core;
using UnityEngine;
using Magic.Game.Common.User;

[AddComponentMenu("Track-Settings/Weather Switcher")]

public class WeatherSwitcher : WeatherSwitcherBase
{
    /// <summary>
    /// Each of the other per-weather lists is indexed by a position in this list, so each must be
    /// at least as long as this one.
    /// </summary>
    public List<Magic.Game.Common.User.Weather> Weather;
    public List<Material> Skybox;
    public MeshRenderer TargetSkybox;
    public List<Material> TrackMaterial;
    public List<Material> TrackMaterialNormalMap;
    public GameObject TrackGeo;
    public GameObject TrackCamera;
    public Camera[] ViewDistanceCams;
    public List<Color> FogColor;
    public List<float> FogDensity;
    public List<Texture2D> LightmapTextures;
    /// <summary>
    /// The lightmap contrast factor for low material quality
    /// </summary>
    public List<float> LightmapContrastFactor;
    public Material WorldMaterial;

    public override void ApplyWeather(Magic.Game.Common.User.Weather weather, ModeGameRace.GameQuality? quality, bool loadResources = false)
    {
        base.ApplyWeather(weather, quality, loadResources);
        int weatherIndex = -1;
        // The first matching entry wins; later duplicates are ignored.
        for (int i = 0; i < Weather.Count; i++)
        {
            if (Weather[i] == weather)
            {
                weatherIndex = i;
                break;
            }
        }

        // An unknown weather returns here after base.ApplyWeather has already run.
        if (weatherIndex < 0)
        {
            Global.LogError("WeatherSwitcher: weather not found: " + weather, null);
            return;
        }
        //fog
        RenderSettings.fog = true;
        RenderSettings.fogColor = FogColor[weatherIndex];
        RenderSettings.fogDensity = FogDensity[weatherIndex];

        //sky and ambient color
        Camera trackCam = TrackCamera.GetComponent<Camera>();
        // A null skybox entry means the camera clears to the fog color instead of drawing a sky.
        bool hasSkybox = Skybox[weatherIndex] != null;
        trackCam.backgroundColor = FogColor[weatherIndex];
        if (hasSkybox)
        {
            trackCam.clearFlags = CameraClearFlags.Depth;
        }
        else
        {

            trackCam.clearFlags = CameraClearFlags.SolidColor;

            // The view-distance cameras are clipped at the fog end distance, so nothing beyond it
            // is drawn against the flat background.
            float fogEnd = RenderSettings.fogEndDistance;
            foreach (Camera cam in ViewDistanceCams)
            {
                cam.farClipPlane = fogEnd;
            }
        }



        //Set right Skybox Material
        if ((bool)TargetSkybox)
        {

            if (!hasSkybox)
            {
                // The renderer is hidden, but its material is still assigned below.
                TargetSkybox.enabled = false;
            }
            TargetSkybox.material = Skybox[weatherIndex];
        }




        //find all the part of the track.
        var stack = new Stack<Transform>();
        // When TrackGeo is missing, the stack stays empty and the traversal below does nothing.
        if(!TrackGeo)
        {
            Global.Fail("WeatherSwitcher: TrackGeo not set");
        }
        else
        {
            stack.Push(TrackGeo.transform);
        }
        // This is an iterative depth-first walk that includes TrackGeo itself. Setting
        // sharedMaterial changes the material on every renderer that uses it.
        while (stack.Count > 0)
        {
            Transform t = stack.Pop();

            for (int i = 0; i < t.childCount; i++)
            {
                stack.Push(t.GetChild(i));
            }
            GameObject go = t.gameObject;

            if (go == null)
                continue;

            //check for meshrenderer components
            if ((bool)go.renderer)
            {
                //use the normal mapping track binding mateial, if we are running on the normal map device
                if (!loadResources)
                {
                    go.renderer.sharedMaterial = TrackMaterialNormalMap[weatherIndex];
                }
                else
                {
                    //now set the right material setting.
                    go.renderer.sharedMaterial = TrackMaterial[weatherIndex];
                }
                //switch the ambient lighting now.
                SwitchAmbientLighting(weatherIndex, go.renderer.sharedMaterial);
            }
        }

        if (WorldMaterial != null)
        {
            if (loadResources)
            {
                Shader nightShader = Shader.Find("Mobile/Diffuse");
                if (nightShader != null)
                {
                    WorldMaterial.shader = nightShader;
                }
                else
                {
                    Global.LogError("Mobile/Diffuse shader not found - can't switch to low material", null);
                }
            }
            SwitchAmbientLighting(weatherIndex, WorldMaterial);
        }
        else
        {
            Global.LogError("World Material missing in WeatherSwitcher", gameObject);
        }

    }

    private void SwitchLightmaps(int weatherIndex)
    {
        // The texture is swapped only when both the weather lightmaps and the scene lightmaps
        // exist; only the first scene entry is changed.
        if (LightmapTextures.Count > 0 && LightmapSettings.lightmaps.Length > 0)
        {
            if (LightmapSettings.lightmaps.Length > 1)
            {
                Global.LogWarning("The Lightmaparray of this scene is bigger than 1.", null);
            }

            // exchange texture
            LightmapData[] lightLightmaps = LightmapSettings.lightmaps;
            LightmapData firstLightmapdata = lightLightmaps[0];
            firstLightmapdata.lightmapFar = LightmapTextures[weatherIndex];
            lightLightmaps[0] = firstLightmapdata;
            // The modified array is assigned back so the scene picks up the new lightmapFar.
            LightmapSettings.lightmaps = lightLightmaps;

            //unload all the old lightmaps, only the ones that are in the current lightmap
            List<Texture2D> dirtyTextures = new List<Texture2D>();
            for (int i = 0; i < LightmapTextures.Count; i++)
            {
                Texture2D itemI = LightmapTextures[i];
                if (itemI != firstLightmapdata.lightmapFar)
                {
                    // After this, only the current weather's entry stays in LightmapTextures, so a
                    // later call with another index finds null there.
                    LightmapTextures[i] = null;
                    // The Contains check makes sure a texture listed under several weathers is
                    // unloaded only once.
                    if (!dirtyTextures.Contains(itemI))
                    {
                        dirtyTextures.Add(itemI);
                    }

                }
            }

            //unload old textures to free up memory
            for (int i = 0; i < dirtyTextures.Count; i++)
            {
                Texture2D itemI = dirtyTextures[i];
                dirtyTextures[i] = null;
                Resources.UnloadAsset(itemI);
            }


        }
    }

    /// <summary>
    /// Materials without _LightmapFactor are left untouched.
    /// </summary>
    private void SwitchAmbientLighting(int weatherIndex, Material m)
    {
        // switch
        if (m.HasProperty("_LightmapFactor"))
        {
            m.SetFloat("_LightmapFactor", LightmapContrastFactor[weatherIndex]);
        }
    }

}
