namespace App.Controls { }
namespace Magic.Assets { }
namespace Magic.Common { }
namespace Magic.Common.PlatformAdapter { }
namespace Magic.Framework { }
namespace Magic.Framework.Services { }
namespace Magic.Game.Common.Achievements { }
namespace Magic.Game.Common.Assets { }
namespace Magic.Game.Common.Data { }
namespace Magic.Game.Common.IAB { }
namespace Magic.Game.Common.Positions { }
namespace Magic.Game.Common.Race { }
namespace Magic.Game.Common.Race.Parser { }
namespace Magic.Game.Common.Xml { }
namespace Magic.Game.GhostData { }
namespace Magic.Game.Master { }
namespace Magic.Game.Master.User { }
namespace Magic.Game.Network { }
namespace Magic.Game.Physics { }
namespace Magic.Game.SharedUnity { }
namespace Magic.Game.SharedUnity.App { }
namespace Magic.Gui.Controllers { }
namespace Magic.Gui.Server { }
namespace Magic.Gui.States { }
namespace Magic.Gui.States.Gui { }
namespace Magic.Gui.States.Gui.Game { }
namespace Magic.Gui.Unity.Controls.Layout { }
namespace Magic.Gui.Unity.Controls.Messageboxes { }
namespace Magic.Gui.Unity.Extended { }
namespace Magic.Gui.Unity.Iterator { }
namespace Magic.Gui.Unity.Model { }
namespace Magic.Gui.Unity.States { }
namespace Magic.Gui.Unity.Texts { }
namespace Magic.Net { }
namespace Magic.Shop { }
namespace Magic.Tracking { }
namespace Magic.Web { }
namespace Magic.Weblink { }
namespace Cute { }
// SCRATCH placeholders (not to be committed to main): each is replaced by the real class
public class LimbSegment {} public abstract class IPoseSolver { public abstract void SolveStep(Http.PhysicsManager physics, int k, int l); public abstract void ApplyPose(Http.PhysicsManager physics); }
public class ConnectionState {} public interface IConnection {} public class CryptoSession {} public class WalletPanel {}
public class StateGameRacePersonalBest : StateGameMenuBar { protected virtual System.Collections.Generic.List<string> BuildSharingTargets() { return null; } }
public class StateGameRacePaused : StateGameMenuBar { protected virtual void OnButtonClicked(Magic.Gui.Unity.Controls.Button sender) {} }
public class StateGameAvatar : State { protected virtual void OnPurchaseRequested() {} protected virtual void OnPrepareFlow() {} }
namespace Magic.Game.Common.Race.Parser.Xml { }
