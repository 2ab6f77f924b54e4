using System.IO;
using UnityEngine;
using Xunit;
namespace Game.Tests {
[Collection("EngineLoop")]
public class ZzBake {
  [Fact] public void Bake() {
    string root = "/tmp/wt-race18";
    Application.dataPath = root + "/Assets";
    Application.platform = RuntimePlatform.LinuxPlayer;
    EngineLoop.Reset();
    EngineLoop.StartScene(typeof(RootNode));
    EngineLoop.RunFrame();
    SceneFile.Build("Kitzbuehel__PRECACHED__");
    Application.platform = RuntimePlatform.WindowsEditor;
    string bake = "/tmp/bake-race18"; Directory.CreateDirectory(bake + "/Assets/Physic/Kitzbuehel"); Directory.SetCurrentDirectory(bake);
    var world = new Http.PhysicsWorld(30f); world.IsReady();
    var curves = new Skiing.TrackCurveSet("Kitzbuehel");
    var bf = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
    Assert.True((bool)typeof(Skiing.TrackCurveSet).GetMethod("BuildCurves", bf).Invoke(curves, null));
    typeof(Skiing.TrackCurveSet).GetMethod("SaveToFile", bf).Invoke(curves, null);
    var flags = new Skiing.PhysicFlagSet(world, "Kitzbuehel", curves.curves, false);
    foreach (var lane in flags.lanes) { Assert.True(lane.BuildSegments()); Assert.Equal(2, lane.segments.Count); }
    typeof(Skiing.PhysicFlagSet).GetMethod("SaveToFile", bf).Invoke(flags, null);
  }
}}
