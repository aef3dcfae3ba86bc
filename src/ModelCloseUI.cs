/*
 * Makes the button it sits on close the shown model. A click reactivates the ScanningPanel under
 * Canvas and hides this button's own object, which disables this component. On disable, each model
 * found by key under "modelparent" is hidden, moved back under its trackable transform from
 * manager.modelDic, and reset to a fixed pose.
 */
using UnityEngine;
using UnityEngine.UI;
using Vuforia;

public class ModelCloseUI : MonoBehaviour {

    private Button CloseBtn;
    private GameObject ScanningPanel;
    private Transform ModelParent;

    public ModelScanManager manager;

	void Start () {
        CloseBtn = transform.GetComponent<Button>();
        CloseBtn.onClick.AddListener(OnCloseModelBtnClick);
        ScanningPanel = GameObject.Find("Canvas").transform.Find("ScanningPanel").gameObject;
        ModelParent = GameObject.Find("modelparent").transform;

        Debug.Log(ScanningPanel.name);
    }
	 
	void OnCloseModelBtnClick()
    {
        if(ScanningPanel != null)
            ScanningPanel.SetActive(true);
        // CloseBtn is taken from this same object, so hiding it also disables this component and
        // runs OnDisable.
        CloseBtn.gameObject.SetActive(false);
    }

    void IdentityGameObject(Transform trs)
    {
        trs.localPosition = Vector3.zero;
        // Returned models get a 90° X rotation and a scale of 2.5.
        trs.localRotation = Quaternion.Euler(new Vector3(90, 0, 0));
        trs.localScale = Vector3.one * 2.5f;
    }

    void OnDisable()
    {
        if(ModelParent != null)
        {
            //model消失的时候
            foreach (string item in manager.modelDic.Keys)
            {
                // The loop stops as soon as modelparent has no children left.
                if(ModelParent.childCount <= 0)
                {
                    break;
                }
                // Keys are trackable names, and LoadDataSet names each model after its trackable,
                // so this finds the model by its direct child name.
                var found = ModelParent.Find(item);
                if (found != null)
                {
                    var model = found.gameObject;

                    model.transform.gameObject.SetActive(false);
                    model.transform.SetParent(manager.modelDic[item]);
                    IdentityGameObject(model.transform);
                    Debug.Log("guanshanglalallalalalalala");
                }
            }
        }
    }

}
