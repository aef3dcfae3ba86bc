/*
 * Downloads model.zip, saves it to persistent data and unzips it. It then removes every existing
 * trackable behaviour and registers LoadDataSet to run once Vuforia has started. LoadDataSet loads
 * and activates the unzipped dataset, then gives each trackable an inactive model prefab and a
 * ModelSceneTargetEvent. modelDic maps trackable names to their transforms, so ModelCloseUI can
 * return models to their targets.
 */
using UnityEngine;
using System.Collections;
using Vuforia;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class ModelScanManager : MonoBehaviour {

    private Button returnButton;
    public Dictionary<string, Transform> modelDic;

    private UnZipPathInfo zipinfo;
    private string zipname = "model.zip";
    private string DownLoadPath = Util.FTPDOWNLOADPATH + "arFileUpload/model/";

    void Start () {
        returnButton = transform.Find("Image/ReturnButton").GetComponent<Button>();
        returnButton.onClick.AddListener(OnReturnButton);
        // The coroutine runs only up to its first yield, the download, before Start continues, so
        // modelDic exists before LoadDataSet can use it.
        StartCoroutine(DownModelZip());
        Debug.Log("====进入======");
        modelDic = new Dictionary<string, Transform>();
    }

    IEnumerator DownModelZip()
    {
        Debug.Log("========================================================="+DownLoadPath+zipname);
        WWW w3zip = new WWW(DownLoadPath + zipname);

        yield return w3zip;

        // On a download error the coroutine ends, and nothing is unzipped or registered.
        if (!string.IsNullOrEmpty(w3zip.error))
        {
            Debug.Log(w3zip.error);
            yield break;
        }
        if (w3zip.isDone)
        {
            byte[] mybyte = w3zip.bytes;
            Debug.Log(mybyte.Length);
            System.IO.File.WriteAllBytes(Application.persistentDataPath + "\\" + zipname, mybyte);

            // Waits one frame at a time until the saved archive is present on disk.
            while (!System.IO.File.Exists(Application.persistentDataPath + "\\" + zipname))
            {
                yield return new WaitForEndOfFrame();
            }

            zipinfo = new UnZipPathInfo();
            ZipUtility.UnzipFile(Application.persistentDataPath + "\\" + zipname, Application.persistentDataPath, zipinfo);

            // Waits until the unzip has produced the dataset file that LoadDataSet loads from
            // zipinfo.vuforia_book_path.
            while (!System.IO.File.Exists(zipinfo.vuforia_book_path))
            {
                yield return new WaitForEndOfFrame();
            }

            //删除原本的
            var behaviours = TrackerManager.Instance.GetStateManager().GetTrackableBehaviours();
            // Clears all current trackable behaviours, so only the new dataset's targets remain.
            foreach (var item in behaviours)
            {
                TrackerManager.Instance.GetStateManager().DestroyTrackableBehavioursForTrackable(item.Trackable);
            }
            // OnDestroy unregisters this callback.
            VuforiaARController.Instance.RegisterVuforiaStartedCallback(LoadDataSet);

        }

    }

    void LoadDataSet()
    {
        string path = zipinfo.vuforia_book_path;
        Debug.Log(path);
        ObjectTracker objectTracker = TrackerManager.Instance.GetTracker<ObjectTracker>();
        Debug.Log(objectTracker);
        DataSet dataSet = objectTracker.CreateDataSet();
        Debug.Log(dataSet);

        // The path is absolute. On failure the dataset is destroyed and no models are created.
        if (dataSet.Load(path, VuforiaUnity.StorageType.STORAGE_ABSOLUTE))
        {
            Debug.Log("====================");
            // The tracker is stopped while the dataset is activated, then started again.
            objectTracker.Stop();

            objectTracker.ActivateDataSet(dataSet);

            objectTracker.Start();

            var behaviours = TrackerManager.Instance.GetStateManager().GetTrackableBehaviours();
            foreach (var trackable in behaviours)
            {
                // Renaming each trackable object to its trackable name lets the model, named the
                // same, be found later by that name.
                trackable.gameObject.name = trackable.TrackableName;
                trackable.transform.localPosition = Vector3.zero;
                trackable.transform.localRotation = Quaternion.identity;
                trackable.transform.localScale = Vector3.one;

                GameObject gameObject;
                var zhuPrefabName = "zhu";
                // Every target whose name contains "zhu" shares the single UIPrefabs/zhu prefab.
                // Example: "zhu_2" loads zhu, while any other target loads the prefab with its
                // exact name.
                if (trackable.TrackableName.Contains(zhuPrefabName))
                {
                    gameObject = Instantiate(Resources.Load("UIPrefabs/" + zhuPrefabName)) as GameObject;
                }
                else
                {
                    gameObject = Instantiate(Resources.Load("UIPrefabs/" + trackable.TrackableName)) as GameObject;
                }

                gameObject.name = trackable.name;
                gameObject.transform.SetParent(trackable.transform);
                gameObject.transform.localScale = Vector3.one * 2.5f;
                gameObject.transform.localPosition = Vector3.zero;
                gameObject.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));

                // Each model starts inactive under its target.
                gameObject.SetActive(false);
                Debug.Log(gameObject.name);
                Debug.Log("====tianjia ======");

                //后台使用
                if (!modelDic.ContainsKey(trackable.name))
                {
                    modelDic.Add(trackable.name, trackable.transform);
                }
                trackable.gameObject.AddComponent<ModelSceneTargetEvent>();
            }

        }
        else
        {
            objectTracker.DestroyDataSet(dataSet, false);
        }
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            OnReturnButton();
        }
    }

    void OnReturnButton()
    {
        System.GC.Collect();
        modelDic.Clear();
        // Unlike the book panel, this loads the Loading scene synchronously after clearing the
        // model map.
        SceneManager.LoadScene("Loading");
        InterfaceTool.Instance.BackAppAnd();
    }

    private void OnDestroy()
    {
        modelDic.Clear();
        // Stops the object tracker and removes the started callback, so LoadDataSet cannot run
        // after this object is gone.
        ObjectTracker objectTracker = TrackerManager.Instance.GetTracker<ObjectTracker>();
        ImageTargetManager.GetTargetInstance().StopObjectTracker(objectTracker);
        VuforiaARController.Instance.UnregisterVuforiaStartedCallback(LoadDataSet);
        Debug.Log("=======================");
    }

}
