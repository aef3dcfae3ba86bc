/*
 * Controls the Vuforia camera and image-target recognition through a singleton created on first
 * use. GetDataSet first destroys trackable objects left from an earlier load. It then registers
 * LoadDataSet to run once Vuforia has started. LoadDataSet loads the dataset from the absolute
 * path in Util.zipInfo, activates it and prepares every page target. The start and stop helpers
 * switch the camera, or a given tracker with all its datasets, on or off.
 */
using System.Collections.Generic;

using UnityEngine;

using Vuforia;

using System;
public class ImageTargetManager
{
    /// <summary>
    /// mark_objTracker
    /// </summary>
    Vuforia.ObjectTracker mark_objTracker;

    private static ImageTargetManager targetInstance;

    private ImageTargetManager() { }

    /// <summary>
    /// The instance is created on the first call, and later calls return the same one.
    /// </summary>
    public static ImageTargetManager GetTargetInstance()
    {
        if (targetInstance == null)
        {
            targetInstance = new ImageTargetManager();
        }
        return targetInstance;
    }

    /// <summary>
    /// 打开AR摄像头
    /// </summary>
    public void StartARCamera()
    {
        CameraDevice.Instance.Start();
    }

    /// <summary>
    /// 关闭AR摄像头
    /// </summary>
    public void StopARCamera()
    {
        if (CameraDevice.Instance.IsActive())
        {
            CameraDevice.Instance.Stop();
        }
    }

    /// <summary>
    /// 开始识别
    /// </summary>
    /// <param name="mark_objTracker"></param>
    public void StartObjectTracker(Vuforia.ObjectTracker mark_objTracker)
    {
        if (mark_objTracker != null)
        {
            Debug.Log("******************************************************");
            mark_objTracker.Start();
            // Every dataset the tracker holds is activated, not only the one loaded last.
            foreach (DataSet set in mark_objTracker.GetDataSets())
            {
                mark_objTracker.ActivateDataSet(set);
            }
        }
        else
        {
            Debug.Log("tracker null");
        }
    }

    /// <summary>
    /// 停止识别
    /// </summary>
    /// <param name="mark_objTracker"></param>
    public void StopObjectTracker(Vuforia.ObjectTracker mark_objTracker)//停止
    {
        // If the tracker is already stopped, nothing happens, and its datasets keep their current
        // activation.
        if (mark_objTracker != null && mark_objTracker.IsActive)
        {
            mark_objTracker.Stop();
            foreach (DataSet set in mark_objTracker.GetDataSets())
            {
                mark_objTracker.DeactivateDataSet(set);
            }
        }
    }

    /// <summary>
    /// 加载资源包
    /// </summary>
    public void GetDataSet()
    {
        IEnumerable<TrackableBehaviour> behaviours = TrackerManager.Instance.GetStateManager().GetTrackableBehaviours();
        foreach (TrackableBehaviour behaviour in behaviours)
        {
            //删除上次未卸载的AR对象
            TrackerManager.Instance.GetStateManager().DestroyTrackableBehavioursForTrackable(behaviour.Trackable, true);
        }
        // Loading waits for Vuforia's started callback, so the tracker exists when LoadDataSet
        // asks for it. An earlier registration is dropped first, so LoadDataSet runs once.
        VuforiaARController.Instance.UnregisterVuforiaStartedCallback(GetTargetInstance().LoadDataSet);
        VuforiaARController.Instance.RegisterVuforiaStartedCallback(GetTargetInstance().LoadDataSet);
    }

    /// <summary>
    /// 初始化
    /// </summary>
    void LoadDataSet()
    {
        string dataSetPath = string.Empty;
        // Without zipInfo, no dataset is loaded and no page targets appear.
        if (Util.zipInfo == null)
        {
            Debug.Log("AR书本信息为空！请重新加载信息！");
            return;
        }

        dataSetPath = Util.zipInfo.vuforia_book_path;
        Debug.Log(dataSetPath);
        Vuforia.ObjectTracker tracker = TrackerManager.Instance.GetTracker<Vuforia.ObjectTracker>();
        Debug.Log(tracker);
        Vuforia.DataSet dataSet = tracker.CreateDataSet();
        Debug.Log(dataSet);
        // A failed load leaves the tracker running as it was, destroys the new dataset, and no
        // targets are prepared.
        if (dataSet.Load(dataSetPath, VuforiaUnity.StorageType.STORAGE_ABSOLUTE))
        {
            Debug.Log("====================");
            tracker.Stop();  // stop tracker so that we can add new dataset
            tracker.ActivateDataSet(dataSet);  // activate dataset
            tracker.Start(); // start tracker

            // This loop covers all trackable behaviours, including any from datasets loaded
            // earlier.
            IEnumerable<TrackableBehaviour> behaviours = TrackerManager.Instance.GetStateManager().GetTrackableBehaviours();
            foreach (TrackableBehaviour behaviour in behaviours)
            {
                //把trackName去掉comics 方便以后添加识别
                behaviour.gameObject.name = int.Parse(behaviour.TrackableName.Split('-')[1]).ToString();
                // Each target's transform is reset and its width set to 0.38, giving all pages the
                // same origin and size before TargetTrackableEventHandler is attached.
                behaviour.transform.localPosition = Vector3.zero;
                behaviour.transform.localRotation = Quaternion.identity;
                behaviour.transform.localScale = Vector3.one;
                behaviour.GetComponent<ImageTargetBehaviour>().SetWidth(0.38f);
                behaviour.gameObject.AddComponent<TargetTrackableEventHandler>();
            }
        }
        else
        {
            tracker.DestroyDataSet(dataSet, false);
        }
    }

    /// <summary>
    /// 销毁资源包
    /// </summary>
    void DestroyAllDataSets()
    {
        var tracker = TrackerManager.Instance.GetTracker<Vuforia.ObjectTracker>();
        // With false, the trackables' GameObjects stay in the scene while the datasets are
        // destroyed.
        tracker.DestroyAllDataSets(false);
    }

    /// <summary>
    /// 获取所有的资源包
    /// </summary>
    void GetAllDataSets()
    {
        Vuforia.ObjectTracker tracker = TrackerManager.Instance.GetTracker<Vuforia.ObjectTracker>();

        foreach (DataSet item in tracker.GetDataSets())
        {
            Debug.Log(item.Path);
            Debug.Log(item);
        }
    }
}
