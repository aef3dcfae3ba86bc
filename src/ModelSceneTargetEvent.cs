/*
 * Reacts to Vuforia tracking changes for the image target it sits on. When the target is seen, it
 * shows the models parented under that target; when the target is lost, it hands them back to a
 * shared model parent. Awake looks up the scanning indicator, the model parent and the canvas
 * close button by tag or name. Start registers this component with the target's TrackableBehaviour
 * so that OnTrackableStateChanged gets called. The modelClose flag links the two handlers: a find
 * sets it and the first loss that follows hands every model to the model parent and clears it.
 */
using UnityEngine;
using UnityEngine.UI;
using Vuforia;

/// <summary>
/// A custom handler that implements the ITrackableEventHandler interface.
/// </summary>
public class ModelSceneTargetEvent : MonoBehaviour ,ITrackableEventHandler
{
    #region PRIVATE_MEMBER_VARIABLES

    private GameObject scanning;
    private GameObject CloseBtn;
    private bool modelClose; //模型是不是为关闭的状态（识别不到）
    private TrackableBehaviour mTrackableBehaviour;
    private Transform ModelParent;
    #endregion // PRIVATE_MEMBER_VARIABLES

    #region UNTIY_MONOBEHAVIOUR_METHODS
    void Awake()
    {
        Debug.Log("111111111111111111111111111");
       scanning = GameObject.FindGameObjectWithTag("Scanning");
       ModelParent = GameObject.Find("modelparent").transform;
        CloseBtn = GameObject.Find("Canvas").transform.Find("close").gameObject;
        Debug.Log(CloseBtn.name+"99999999999999999999999999999");
        modelClose = false;
    }

    void Start()
    {
        mTrackableBehaviour = GetComponent<TrackableBehaviour>();
        if (mTrackableBehaviour)
        {
            mTrackableBehaviour.RegisterTrackableEventHandler(this);
        }      
    }
    #endregion // UNTIY_MONOBEHAVIOUR_METHODS



    #region PUBLIC_METHODS

    /// <summary>
    /// Implementation of the ITrackableEventHandler function called when the
    /// tracking state changes.
    /// </summary>
    public void OnTrackableStateChanged(
                                    TrackableBehaviour.Status previousStatus,
                                    TrackableBehaviour.Status newStatus)
    {
        // Detected, tracked and extended-tracked all count as visible; every other status,
        // including not found, runs the loss path.
        if (newStatus == TrackableBehaviour.Status.DETECTED ||
            newStatus == TrackableBehaviour.Status.TRACKED ||
            newStatus == TrackableBehaviour.Status.EXTENDED_TRACKED)
        {
            OnTrackingFound();
        }
        else
        {
            OnTrackingLost();
        }
    }
    #endregion // PUBLIC_METHODS



    #region PRIVATE_METHODS

    private void OnTrackingFound()
    {
        CloseBtn.SetActive(false);
        for (int i = 0; i<transform.childCount;i++)
        {
            Transform _modelChild = transform.GetChild(i);
            _modelChild.gameObject.SetActive(true);
            // Each child is reset to a fixed pose on every find: scale 2.5 on all axes, centred on
            // the target and tilted 90 degrees about X.
            _modelChild.localScale = Vector3.one*2.5f;
            _modelChild.localPosition = Vector3.zero;
            _modelChild.localRotation = Quaternion.Euler(new Vector3(90,0,0));
        }
        if (scanning!=null)
        {
            scanning.SetActive(false);
        }
        Debug.Log("Trackable " + mTrackableBehaviour.TrackableName + " found");
        modelClose = true; //设置模型状态为开启状态
    }


    private void OnTrackingLost()
    {
       
        // Backwards, so a child handed to the model parent does not shift the ones still to come.
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            Transform _modelChild = transform.GetChild(i);
            if (modelClose)//如果识别到关闭了 并且是开启状态就修改为关闭状态 并且将父物体重置为parent 不是开启状态关闭显示就可以了
            {
                // SetParent keeps the world pose by default, so the local position, scale and
                // rotation are reset afterwards to place the child at the model parent's origin
                // with unit scale.
                _modelChild.SetParent(ModelParent);
                _modelChild.localPosition = Vector3.zero;
                _modelChild.localScale = Vector3.one;
                _modelChild.localRotation = Quaternion.identity;                   
                CloseBtn.SetActive(true);
            }
            else
            {
                _modelChild.gameObject.SetActive(false);
            }
           
        }
        modelClose = false;
        Debug.Log("Trackable " + mTrackableBehaviour.TrackableName + " lost");
    }

    #endregion // PRIVATE_METHODS
}
