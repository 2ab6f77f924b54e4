/// <summary>
/// After the base initial-load setup on entering, the LiveAssetManager state is removed from the
/// root control node.
/// </summary>
public class StateMobileGameInitLoad : StateGameInitLoadBase
{
	public override void Enter()
	{
		base.Enter();

		ControlNode.Root().RemoveChild(State.Get<LiveAssetManager>());
	}
}
