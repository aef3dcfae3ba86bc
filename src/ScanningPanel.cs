/*
 * A panel with no behaviour beyond PanelBase, placed on the Common layer at Init.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScanningPanel : PanelBase
{
    public override void Init(params object[] args)
    {
        base.Init(args);
        layer = PanelLayer.Common;
    }
}
