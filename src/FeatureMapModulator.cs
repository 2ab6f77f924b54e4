/*
 * Each frame, samples a lighting map texture under the skier's position and uses the result to
 * darken or tint the skier's materials and snow particles. Start finds the camera and map
 * component on the object named CameraFeatureMap, picks the transform to sample, collects the
 * particle animators and records a base specular value. Update projects that transform through the
 * map camera into viewport coordinates, reads the map there with bilinear filtering, blends with
 * the map's blend color, and turns the sample into a scalar Intensity and a color IntensityRgb.
 * Those values are then written to every MaterialSwitcher's active material and to the particle
 * color animations. SetUseFeatureMap(false) turns the sample into plain white.
 */
using System.Collections.Generic;
using UnityEngine;
using App.Core;

/// <summary>
/// A feature map modulator.
/// </summary>
[ObfuscatorSkipMonoBehaviour]
public class FeatureMapModulator : MonoBehaviour
{
    /// <summary>
    /// Should im use the featuremap.
    /// </summary>
    private bool _useFeatureMap = true;

    /// <summary>
    /// The material switchers.
    /// </summary>
    private MaterialSwitcher[] _materialSwitchers;

    /// <summary>
    /// The particles.
    /// </summary>
    private List<ParticleAnimator> _particles;
    
    /// <summary>
    /// Snow particles.
    /// </summary>
    private List<ParticleAnimator> _particlesLargeSnow;
    
    /// <summary>
    /// The specular factor.
    /// </summary>
    private float _specularFactor;

    /// <summary>
    /// The feature cam.
    /// </summary>
    public Camera FeatureCam;
    /// <summary>
    /// The feature map.
    /// </summary>
    public FeatureMapTexture FeatureMap;
    /// <summary>
    /// The skier setup script.
    /// </summary>
    public SkierSetup SkierSetupScript;

    /// <summary>
    /// The color animation.
    /// </summary>
    private Color[] _colorAnimation = new Color[5];

    /// <summary>
    /// The hcolor animation large.
    /// </summary>
    private Color[] _colorAnimationLargeSnow = new Color[5];

    /// <summary>
    /// The target transform.
    /// </summary>
    private Transform _myTransform;
    
    /// <summary>
    /// _intensity.
    /// </summary>
    private float _intensity;

    // The rgb
    private Color _intensityRgb;

    /// <summary>
    /// Gets the intensity.
    /// </summary>
    /// <value>The intensity.</value>
    public float Intensity {
        get {
            return _intensity;
        }

        private set {
            _intensity = value;
        }
    }

    public Color IntensityRgb
    {
        get
        {
            return _intensityRgb;
        }

        private set
        {
            _intensityRgb = value;
        }
    }

    /// <summary>
    /// The start.
    /// </summary>
    public void Start()
    {
        Intensity = 1f;
        IntensityRgb = UnityEngine.Color.white;

        // When the object exists, its components replace whatever FeatureCam and FeatureMap were
        // set in the inspector; otherwise those stay as they were.
        GameObject gameObject = GameObject.Find("CameraFeatureMap");
        if ((bool)gameObject)
        {
            FeatureCam = gameObject.GetComponent<Camera>();
            FeatureMap = gameObject.GetComponent<FeatureMapTexture>();
        }

        // The camera target root is preferred when there is one; otherwise this object's own
        // transform is sampled.
        _myTransform = SkierSetupScript != null && SkierSetupScript.CamTargetRoot != null ? SkierSetupScript.CamTargetRoot : transform;

        // Init particles
        _particles = new List<ParticleAnimator>();
        _particlesLargeSnow = new List<ParticleAnimator>();
        if (SkierSetupScript != null)
        {
            if (SkierSetupScript.SkierSnowParticles.Length > 0)
            {
#pragma warning disable 618
                foreach (var particle in SkierSetupScript.SkierSnowParticles)
#pragma warning restore 618
                {
                    var pa = particle.gameObject.GetComponent<ParticleAnimator>() as ParticleAnimator;
                    Global.Assert(pa != null);

                    if (pa != null)
                    {
                        // Only the last animator's array is kept, and in Update it supplies the
                        // base alpha for every animator in the list, indexed by the same i, so it
                        // must be at least as long as each animator's array.
                        _colorAnimation = pa.colorAnimation;
                        _particles.Add(pa);
                    }
                }
            }
            if (SkierSetupScript.SkierLargeSnowParticles.Length > 0)
            {
#pragma warning disable 618
                foreach (var particle in SkierSetupScript.SkierLargeSnowParticles)
#pragma warning restore 618
                {
                    var pa = particle.gameObject.GetComponent<ParticleAnimator>() as ParticleAnimator;
                    Global.Assert(pa != null);

                    if (pa != null)
                    {
                        _colorAnimationLargeSnow = pa.colorAnimation;
                        _particlesLargeSnow.Add(pa);

                        // Make the large snow particles a bit more transparent than the regular ones.
                        var colorAnimation = pa.colorAnimation;
                        for (int i = 0; i < colorAnimation.Length; i++)
                        {
                            // Alphas are scaled once here, for example 0.8 becomes 0.6; Update
                            // recomputes them from the stored unscaled array so the factor is not
                            // applied again each frame.
                            colorAnimation[i].a = _colorAnimationLargeSnow[i].a * 0.75f;
                        }
                        pa.colorAnimation = colorAnimation;
                    }
                }
            }
        }

        // Init materials
        _materialSwitchers = GetComponents<MaterialSwitcher>();
        if (_materialSwitchers != null)
        {
            foreach (var materialSwitcher in _materialSwitchers)
            {
                var material = materialSwitcher.GetActiveMaterial();

                if (material.HasProperty("_Specular"))
                {
                    // With several switchers, the last one whose active material has _Specular
                    // sets the base value that Update scales.
                    _specularFactor = material.GetFloat("_Specular");
                }
            }
        }
    }

    /// <summary>
    /// Toggle FeatureMap on or off.
    /// <param name="useFeatureMap">If set to <c>true</c> use feature map.</param>
    /// </summary>
    public void SetUseFeatureMap(bool useFeatureMap)
    {
        this._useFeatureMap = useFeatureMap;
    }

    /// <summary>
    /// The update.
    /// </summary>
    public void Update()
    {
        // Check components
        if (FeatureCam == null || FeatureMap == null || FeatureMap.FeatureMap == null)
        {
            return;
        }
        // A square aspect keeps the viewport coordinates in step with the square map texture's
        // UVs.
        FeatureCam.aspect = 1f;
        // Get intensity at current position
        Texture2D map = FeatureMap.FeatureMap;
        Vector3 viewportPosition = FeatureCam.WorldToViewportPoint(_myTransform.position);
        Color feature = Color.white;
        if(_useFeatureMap) {
            // Viewport x and y serve directly as UVs, so the map is taken to cover exactly the
            // camera's view.
            feature = map.GetPixelBilinear(viewportPosition.x, viewportPosition.y);
            feature = Color.Lerp(feature, FeatureMap.BlendColor, FeatureMap.BlendFactor);
        }
        var texFormat = map.format;
        // Single-channel maps keep their data in alpha, so alpha becomes the intensity and a gray
        // color is built from it; other formats give a color and use its grayscale as the scalar.
        if(texFormat == TextureFormat.Alpha8)
        {
            Intensity = feature.a;
            IntensityRgb = new Color(Intensity, Intensity, Intensity);
        }
        else
        {
            IntensityRgb = feature;
            Intensity = IntensityRgb.grayscale;
        }

        // Apply intensity to materials
        if (_materialSwitchers != null)
        {
            foreach (var materialSwitcher in _materialSwitchers)
            {
                var material = materialSwitcher.GetActiveMaterial();

                if (material.HasProperty("_Intensity"))
                {
                    material.SetFloat("_Intensity", Intensity);
                }
                if (material.HasProperty("_Specular"))
                {
                    // Specular follows intensity from the base read in Start: a base of 2 at
                    // intensity 0.5 gives 1.
                    material.SetFloat("_Specular", Intensity * _specularFactor);
                }
                if (material.HasProperty("_DiffuseColor"))
                {
                    var current = material.GetColor("_DiffuseColor");
                    // Keep Alpha
                    current = new Color(IntensityRgb.r, IntensityRgb.g, IntensityRgb.b, current.a);
                    material.SetColor("_DiffuseColor", current);
                }
                if (_useFeatureMap && FeatureMap.UseAmbient && material.HasProperty("_Ambient"))
                {
                    material.SetColor("_Ambient", FeatureMap.Ambient);
                }
            }
        }

        // Snow particles color
        if (SkierSetupScript != null)
        {
            // Particles are brightened by up to 0.1 per channel: a BlendFactor of 0 adds the full
            // 0.1, and a BlendFactor of 1 adds nothing. Channels may go above 1.
            Color newColor = IntensityRgb;
            newColor.r += 0.1f * (1f - FeatureMap.BlendFactor);
            newColor.g += 0.1f * (1f - FeatureMap.BlendFactor);
            newColor.b += 0.1f * (1f - FeatureMap.BlendFactor);
#pragma warning disable 618
            foreach (var particle in _particles)
#pragma warning restore 618
            {
                var pa = particle;

                var colorAnimation = pa.colorAnimation;
                for (int i = 0; i < colorAnimation.Length; i++)
                {
                    colorAnimation[i].r = newColor.r;
                    colorAnimation[i].g = newColor.g;
                    colorAnimation[i].b = newColor.b;
                    // Only the tint is replaced; alpha is restored from the array saved in Start,
                    // so fades along the animation stay as they were.
                    colorAnimation[i].a = _colorAnimation[i].a;
                }
                pa.colorAnimation = colorAnimation;
            }
#pragma warning disable 618
            foreach (var particle in _particlesLargeSnow)
#pragma warning restore 618
            {
                var pa = particle;

                var colorAnimation = pa.colorAnimation;
                for (int i = 0; i < colorAnimation.Length; i++)
                {
                    colorAnimation[i].r = newColor.r;
                    colorAnimation[i].g = newColor.g;
                    colorAnimation[i].b = newColor.b;
                    // The 0.75 factor is applied again here because the base array holds the
                    // values from before the Start scaling.
                    colorAnimation[i].a = _colorAnimationLargeSnow[i].a * 0.75f;
                }
                pa.colorAnimation = colorAnimation;
            }
        }
    }
}
