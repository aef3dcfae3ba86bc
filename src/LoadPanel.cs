/// <summary>
/// 场景加载界面
/// </summary>
public class LoadPanel : PanelBase
{


    public LoadPanel() : base() { }

    public override void Init(params object[] args)
    {
        base.Init(args);
        // Set after base.Init, so Toast replaces any layer the base assigned.
        layer = PanelLayer.Toast;
    }
}
