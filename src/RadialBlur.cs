/*
 * Camera image effect that applies a radial blur scaled by the local skier's speed, using a
 * material built lazily from BlurShader. Start disables the component when render textures or the
 * shader are unsupported, and caches the user config. Process returns the source unchanged when
 * graphics effects are off, no active local skier is moving, or the speed range is invalid;
 * otherwise it blits into a RenderTarget matched to the source size. OnDisable destroys the
 * material and the target.
 */
using App.Core;
using Skiing;
using UnityEngine;

[ObfuscatorSkipMonoBehaviour]
[RequireComponent(typeof(Camera))]
public class RadialBlur : ImageEffectBase
{
    public Shader BlurShader;
    public int MinKmH = 80;
    public int MaxKmH = 150;

    public RenderTexture RenderTarget;
    private Material _blurMaterial;
    private XmlGameUserConfig _userConfig;

    public Material BlurMaterial
    {
        get
        {
            if (_blurMaterial == null)
            {
                _blurMaterial = new Material(BlurShader);
                // HideAndDontSave keeps the material out of the hierarchy and unsaved, so it has
                // to be destroyed explicitly, which OnDisable does.
                _blurMaterial.hideFlags = HideFlags.HideAndDontSave;
            }
            return _blurMaterial;
        }
    }

    public void Start()
    {
        if (!SystemInfo.supportsRenderTextures)
        {
            this.enabled = false;
            return;
        }
        if (!BlurShader || !BlurShader.isSupported)
        {
            this.enabled = false;
        }

        _userConfig = (XmlGameUserConfig)State.Get<UserConfigManager>().Config;
    }

    public void OnDisable()
    {
        if (_blurMaterial)
        {
            DestroyImmediate(_blurMaterial);
        }
        if (RenderTarget)
        {
            DestroyImmediate(RenderTarget);
        }
    }

    public override RenderTexture Process(RenderTexture srcTex)
    {
        if (_userConfig == null || !_userConfig.GraphicsFx)
            return srcTex;

        if (srcTex == null) return null;

        // if render target is not initialized or size changed -> create new
        if (RenderTarget == null || RenderTarget.width != srcTex.width ||
            RenderTarget.height != srcTex.height)
        {
            DestroyImmediate(RenderTarget);
            // The target is rebuilt whenever the source size differs, for example after a
            // resolution change.
            RenderTarget = new RenderTexture(srcTex.width, srcTex.height, 0);
            RenderTarget.hideFlags = HideFlags.HideAndDontSave;
        }

        //Make speed based blur
        ModeGameRace race = State.Get<ModeGameRace>();
        if (race == null || race.RaceWorld == null || race.RaceWorld.GetLocalSkier() == null || race.IsReplay ||
            race.RaceWorld.GetLocalSkier().IsFinished() || ((SkierBase)race.RaceWorld.GetLocalSkier()).IsStopped())
        {
            // The scale is reset to zero so the material holds no stale speed when blurring
            // resumes.
            BlurMaterial.SetFloat("_SpeedScale", 0f);
            return srcTex;
        }

        float blurScale = MaxKmH - MinKmH;
        if (MinKmH >= MaxKmH)
        {
            Global.LogError("RadialBlur: MinKmh >= MaxKmh", this);
            return srcTex;
        }

        // Speed is scaled by 3.6, treating GetSpeed as metres per second, to get km/h. For
        // example, 32 m/s gives 115.2 km/h; minus 80 is 35.2, which lies within 0 to 70, and
        // divided by 70 gives about 0.503.
        float speedScale = race.RaceWorld.GetLocalSkier().GetSpeed() * 3.6f - MinKmH;
        speedScale = (speedScale < 0) ? 0 : speedScale;
        speedScale = (speedScale > blurScale) ? blurScale : speedScale;
        speedScale /= blurScale;

        BlurMaterial.SetFloat("_SpeedScale", speedScale);

        // This tells Unity that reusing these textures without clearing them first is intended.
        RenderTarget.MarkRestoreExpected();
        srcTex.MarkRestoreExpected();
        Graphics.Blit(srcTex, RenderTarget, BlurMaterial);

        return RenderTarget;
    }

}
