/*
 * Turns the resources loaded for one recognised target into a row of buttons, and shows one
 * resource at a time in the matching child: the video player, audio bar, photo, link button, text
 * view or a 3D model under the sibling "model" transform. Awake caches the child widgets and wires
 * their clicks. Start subscribes OnLoadRes to Util.OnGetByteFormWWWAction and keeps the resource
 * keys whose first two underscore parts match the root and parent names. Each successful load
 * callback adds that resource's button through MyInstantiateBtn, and the first button is selected
 * automatically. A failed or empty load of one of its own resources goes to ClearRes, which tears
 * the whole target down.
 * Update polls player readiness, audio progress and Util.IsFound to keep the play controls in
 * step.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using RenderHeads.Media.AVProVideo;
using System.IO;

public class ResCanvasUIEvent : MonoBehaviour
{
    Button LinkBtn;
    string linkPath;
    Button AudioBtn;
    Slider AudioSlider;
    Text AudioProgressTimeText;
    Text AudioLengTimeText;
    AudioSource audioSource;
    Transform Photo;
    Image PhotoImage;
    Button PhotoImageButton;
    MediaPlayer mediaPlayer;
    Button VideoButton;
    bool isVideoPlay;
    bool isAudioPlay;
    Text MyText;
    Transform model;

    GameObject MyScrollView;
    RectTransform ScrollerContent;
    List<string> resList;
    List<string> modelList;
    Dictionary<string, GameObject> sceneModelDic;
    //加载Video视频时显示的图片按钮
    GameObject VideoLoadImage;

    public List<ResourcePrefab> resPreList;

    /// <summary>
    /// Uniform local scale given to every model on both first load and reuse; for example, 0.15
    /// shows a 2-unit model as 0.3 units.
    /// </summary>
    float scaleIndex = 0.15f;
    float audioSourceTime = -1;

    float audioSidlerf;
    bool isdisable;//判断panel页面删除显示

    int hash;

  

    #region
    /// <summary>
    /// Every lookup uses a fixed child path, and GetComponent is called on the Find result, so a
    /// renamed or missing child throws here. "model" is searched on the parent, so this canvas must
    /// have a sibling with that name.
    /// </summary>
    private void Awake()
    {
        MyText = transform.Find("TextScrollView/Viewport/Content/MyText").GetComponent<Text>();
        LinkBtn = transform.Find("Link").GetComponent<Button>();
        AudioBtn = transform.Find("Audio/Audio").GetComponent<Button>();
        AudioSlider = transform.Find("Audio/Progress/Slider").GetComponent<Slider>();
        AudioProgressTimeText = transform.Find("Audio/Progress/ProgressTimeText").GetComponent<Text>();
        AudioLengTimeText = transform.Find("Audio/Progress/LengTimeText").GetComponent<Text>();
        audioSource = transform.Find("Audio/Audio").GetComponent<AudioSource>();
        Photo = transform.Find("Photo");
        PhotoImage = Photo.Find("PhotoImage").GetComponent<Image>();
        PhotoImageButton = PhotoImage.GetComponent<Button>();
        mediaPlayer = transform.Find("Video/VideoPlayer").GetComponent<MediaPlayer>();
        VideoButton = transform.Find("Video/VideoButton").GetComponent<Button>();
        // Stays hidden until Update sees IsReadyOrPlay become true for the selected video.
        VideoButton.gameObject.SetActive(false);
        VideoLoadImage = transform.Find("Video/Load").gameObject;
        ScrollerContent = transform.Find("MyScrollView/Viewport/Content").GetComponent<RectTransform>();
        MyScrollView = transform.Find("MyScrollView").gameObject;
        model = transform.parent.Find("model");
        modelList = new List<string>();
        sceneModelDic = new Dictionary<string, GameObject>();
        resPreList = new List<ResourcePrefab>();
        VideoButton.onClick.AddListener(OnVideoButtonClick);
        LinkBtn.onClick.AddListener(OnLinkBtnClick);
        AudioBtn.onClick.AddListener(OnAudioBtnClick);
        PhotoImageButton.onClick.AddListener(OnPhotoButtonClick);
        mediaPlayer.Events.AddListener(OnVideoEvent);
    }
    /// <summary>
    /// Only the ReadyToPlay event sets this to true, and selecting a video resets it to false;
    /// Update uses it to swap the loading image for the play button.
    /// </summary>
    bool IsReadyOrPlay = false;
    /// <summary>
    /// 加载视频监听事件
    /// </summary>
    /// <param name="player"></param>
    /// <param name="eventType"></param>
    /// <param name="errorCode"></param>
    private void OnVideoEvent(MediaPlayer player, MediaPlayerEvent.EventType eventType, ErrorCode errorCode)
    {
        // ReadyToPlay marks the video ready; FinishedPlaying rewinds it and resets the button, so
        // the next tap plays it again. The other cases do nothing.
        switch (eventType)
        {
            case MediaPlayerEvent.EventType.ReadyToPlay:
                IsReadyOrPlay = true;
                break;
            case MediaPlayerEvent.EventType.Started:

                break;
            case MediaPlayerEvent.EventType.FirstFrameReady:

                break;
            case MediaPlayerEvent.EventType.FinishedPlaying:
                mediaPlayer.Control.Seek(0);
                VideoButton.GetComponent<Image>().color = new Color(1f, 1f, 1f, 1f);
                isVideoPlay = false;
                break;
        }
    }

    void Start()
    {
        Debug.Log("==============开始下载了====================");
        // Every instance subscribes to the shared static event, so each one receives every loaded
        // resource and filters it later; OnDestroy removes the subscription.
        Util.OnGetByteFormWWWAction += OnLoadRes;
        resList = new List<string>();
        string parentName = string.Empty;
        if (Util.ResourcePrefabList != null)
        {
            for (int i = 0; i < Util.ResourcePrefabList.Count; i++)
            {

                // Keys are split on '_': part 0 must equal the root name and part 1 the parent
                // name. For example, "Car_Canvas1_video" is kept when the root is "Car" and the
                // parent is "Canvas1". A key whose first part matches but has no second part
                // throws on str[1].
                string[] str = Util.ResourcePrefabList[i].Split('_');
                string modelname = str[0];
                parentName = transform.parent.name;
                if (string.Equals(transform.root.name, modelname) && string.Equals(parentName, str[1]))
                {
                    resList.Add(Util.ResourcePrefabList[i]);
                    Debug.Log("添加选项按钮-----按钮名称-" + Util.ResourcePrefabList[i] + "--------添加完毕");
                }
            }
        }
        // The upper bound childCount - 1 hides every child except the last one, which keeps its
        // current active state.
        for (int i = 0; i < transform.childCount - 1; i++)
        {
            transform.GetChild(i).gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// 超链接按钮事件
    /// </summary>
    void OnLinkBtnClick()
    {
        // linkPath is only set when a Link resource is selected, so before that the button does
        // nothing.
        if (!string.IsNullOrEmpty(linkPath))
            Application.OpenURL(linkPath);
    }

    /// <summary>
    /// 打开图片全屏展示
    /// </summary>
    void OnPhotoButtonClick()
    {
        // The full-screen view opens only while Util.IsFound is false; otherwise the tap is
        // ignored.
        if (!Util.IsFound)
        {
            PanelMgs.Instance.OpenPanel<FullScreenPanel>(true, PhotoImage.sprite);
        }
    }

    /// <summary>
    /// 打开音频按钮事件
    /// </summary>
    void OnAudioBtnClick()
    {
        // The branch is chosen from the real audioSource state rather than isAudioPlay.
        // isAudioPlay then decides whether Update advances the progress bar.
        if (audioSource.isPlaying)
        {
            audioSource.Pause();
            AudioBtn.GetComponent<Image>().sprite = SpriteManager.instance.audioPlaySp;
            isAudioPlay = false;
        }
        else
        {
            audioSource.Play();
            AudioBtn.GetComponent<Image>().sprite = SpriteManager.instance.audioPauseSp;
            isAudioPlay = true;
        }
    }

    /// <summary>
    /// 打开视频按钮事件
    /// </summary>
    void OnVideoButtonClick()
    {
        // While Util.IsFound is true, the video plays and pauses in place: the button image goes
        // fully transparent while playing and opaque when paused. Otherwise the current video path
        // opens full screen.
        if (Util.IsFound)
        {
            Debug.Log("视屏播放");
            if (mediaPlayer && !isVideoPlay)
            {
                mediaPlayer.Play();
                 VideoButton.GetComponent<Image>().color = new Color(1f,1f,1f, 0);
            }
            // isVideoPlay is only flipped after both tests, so exactly one of the two branches
            // runs per click.
            if (mediaPlayer && isVideoPlay)
            {
                mediaPlayer.Pause();
                VideoButton.GetComponent<Image>().color = new Color(1f, 1f, 1f, 1f);
            }
            isVideoPlay = !isVideoPlay;
        }
        else
        {
            PanelMgs.Instance.OpenPanel<FullScreenPanel>(false, mediaPlayer.m_VideoPath);
        }
    }

    /// <summary>
    /// Sets the button label from the resource type; an unknown type leaves the label from the
    /// ResButton prefab unchanged.
    /// </summary>
    void BtnText(ResourcePrefab prefab, GameObject btn)
    {
        Text text = btn.transform.GetComponentInChildren<Text>();
        switch (prefab.type)
        {
            case ImageTargetResourceType.Video:
                Debug.Log("5555555555555555555555555555555");
                text.text = "视频";
                break;
            case ImageTargetResourceType.Audio:

                text.text = "音频";
                break;
            case ImageTargetResourceType.Link:

                text.text = "链接";
                break;
            case ImageTargetResourceType.Text:

                text.text = "文字";
                break;
            case ImageTargetResourceType.Photo:
                Debug.Log("1111111111111111111111111111111");

                text.text = "图片";
                break;
            case ImageTargetResourceType.Model:

                text.text = "模型";
                break;
            default:
                break;
        }
    }
    #endregion

    /// <summary>
    /// 异步加载回掉
    /// </summary>
    /// <param name="item"></param>
    public void OnLoadRes(ResourcePrefab prefab)
    {
        if (prefab.status > 0)
        {
            Util.indexPageResCount++;
            Debug.Log("666666666666666666666666666666666666666666666666666666666666");
            MyInstantiateBtn(prefab);
        }
        else if (resList.Exists(item => Util.ResourcePrefabDic.ContainsKey(item) && Util.ResourcePrefabDic[item] == prefab))//解析出来的资源不正确的错误操作
        {
            ClearRes(prefab);
        }
    }

    /// <summary>
    /// Removes everything belonging to this target. It closes the control panel and drops the
    /// grandparent from Util.TargetAndResDic. It deletes every key whose first part equals the root
    /// name from both Util collections, returns to ScanningPanel and destroys the grandparent
    /// object.
    /// </summary>
    void ClearRes(ResourcePrefab prefab)
    {
        if (Util.IsHasTarget)
            PanelMgs.Instance.ClosePanel(PanelLayer.Forward, "imagetargetcontrolpanel");
        if (Util.IsFound)
        {
            Util.IsFound = false;
            // The unsubscribe happens only when Util.IsFound was true; otherwise OnDestroy removes
            // it when the destroy completes.
            Util.OnGetByteFormWWWAction -= OnLoadRes;
        }
        Util.TargetAndResDic.Remove(gameObject.transform.parent.parent.gameObject);
        // Matching keys are collected first and removed afterwards, because removing from
        // Util.ResourcePrefabList while indexing it would skip entries.
        List<string> removeKeys = new List<string>();
        for (int i = 0; i < Util.ResourcePrefabList.Count; i++)
        {
            string[] strs = Util.ResourcePrefabList[i].Split('_');
            if (strs[0].Equals(transform.root.name))
            {
                removeKeys.Add(Util.ResourcePrefabList[i]);
            }
        }
        for (int i = 0; i < removeKeys.Count; i++)
        {
            Util.ResourcePrefabDic.Remove(removeKeys[i]);
            Util.ResourcePrefabList.Remove(removeKeys[i]);
        }
        removeKeys.Clear();
        PanelMgs.Instance.OpenPanel<ScanningPanel>();
        PanelMgs.Instance.ClosePanel(PanelLayer.Toast, "loadpanel");
        // Unity destroys the object at the end of the frame, so the caller's remaining statements
        // still run.
        Destroy(gameObject.transform.parent.parent.gameObject);
    }

    /// <summary>
    /// 各种资源的按钮
    /// </summary>
    /// <param name="prefab"></param>
    void MyInstantiateBtn(ResourcePrefab prefab)
    {
        // Content height is sized for all of this canvas's resources at 29 units each, even before
        // their buttons exist; for example, 4 resources give 116.
        Vector2 size = ScrollerContent.GetComponent<RectTransform>().sizeDelta;
        ScrollerContent.GetComponent<RectTransform>().sizeDelta = new Vector2(size.x, resList.Count * 29);
        foreach (var item in resList)
        {
            // Each key in resList must exist in Util.ResourcePrefabDic or this throws. The
            // reference comparison finds which key the loaded prefab belongs to.
            if (Util.ResourcePrefabDic[item] == prefab)
            {
                GameObject btn = Instantiate(ResMgs.Instance.Load("ResButton"));
                btn.name = item;
                btn.transform.SetParent(ScrollerContent);
                btn.transform.localScale = Vector3.one;
                btn.transform.localPosition = Vector3.zero;
                btn.transform.localRotation = Quaternion.identity;
                btn.GetComponent<Button>().onClick.AddListener(delegate { OnResourceBtnClick(prefab, btn); }) ;
                BtnText(prefab, btn);
                // Only the first button created becomes child 0 with a matching name, so the first
                // resource to arrive is shown automatically. Buttons are ordered by arrival, not
                // by resList order.
                if (ScrollerContent.childCount > 0 && string.Equals(item, ScrollerContent.GetChild(0).name))
                {
                    Debug.Log("=============="+prefab.type);
                    OnResourceBtnClick(prefab, btn);
                }
                Debug.Log("实例化选项按钮-----按钮名称-" + item + "--------实例化完毕");
                // One key holds this prefab; a broken first resource has already removed the keys.
                break;
            }
        }

        // When this target has exactly one resource, its lone button is hidden and only the
        // content is shown.
        if (resList.Count == 1&& ScrollerContent.childCount>0)
        {
            ScrollerContent.GetChild(0).gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// 按钮点击事件
    /// </summary>
    /// <param name="prefab"></param>
    void OnResourceBtnClick(ResourcePrefab prefab, GameObject btn)
    {

        PanelMgs.Instance.ClosePanel(PanelLayer.Toast, "loadpanel");
        for (int i = 0; i < this.transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(false);
        }
        for (int i = 0; i < model.childCount; i++)
        {
            // Each child of model is a wrapper whose first child is the model itself, as built in
            // the Model case, so only the models are hidden.
            model.GetChild(i).GetChild(0).gameObject.SetActive(false);
        }
        MyScrollView.SetActive(true);
        for (int i = 0; i < btn.transform.parent.childCount; i++)
        {
            btn.transform.parent.GetChild(i).GetComponent<Image>().sprite = SpriteManager.instance.resButtonUnSelect;
        }
        btn.GetComponent<Image>().sprite = SpriteManager.instance.resButtonSelect;

        AudioBtn.GetComponent<Image>().sprite = SpriteManager.instance.audioPlaySp;
        VideoButton.GetComponent<Image>().color = new Color(1f, 1f, 1f, 1f);

        switch (prefab.type)
        {
            case ImageTargetResourceType.Video:
                VideoLoadImage.SetActive(true);
                // Resetting the flag makes Update show the loading image again until the new video
                // reports ReadyToPlay.
                IsReadyOrPlay = false;
                if (!string.IsNullOrEmpty(prefab.text))
                {
                    if (prefab.text.Trim().Contains("file://"))
                    {
                        string pathStr = prefab.text.Trim().Substring(7);
                        Debug.Log(pathStr);
                        if (File.Exists(pathStr))
                        {
                            mediaPlayer.m_VideoPath = prefab.text.Trim();
                            mediaPlayer.transform.parent.gameObject.SetActive(true);
                            mediaPlayer.OpenVideoFromFile(MediaPlayer.FileLocation.AbsolutePathOrURL, mediaPlayer.m_VideoPath, false);
                            // Seeking to 0.1 s and then calling Play followed by Pause leaves the
                            // new video opened but paused; playback starts from VideoButton.
                            mediaPlayer.Control.Seek(0.1f);
                            mediaPlayer.Play();
                            mediaPlayer.Pause();
                        }
                        else
                        {
                            ClearRes(prefab);
                            PanelMgs.Instance.OpenPanel<HintBox>("资源加载错误，请清空缓存后重试！");
                        }
                    }
                    else
                    {
                        mediaPlayer.m_VideoPath = prefab.text.Trim();
                        mediaPlayer.transform.parent.gameObject.SetActive(true);
                        mediaPlayer.OpenVideoFromFile(MediaPlayer.FileLocation.AbsolutePathOrURL, mediaPlayer.m_VideoPath, false);
                        mediaPlayer.Control.Seek(0.1f);
                        mediaPlayer.Play();
                        mediaPlayer.Pause();
                    }
                }
                else
                {
                    // Empty video text is treated as a broken resource: the target is torn down
                    // and an error hint is shown.
                    ClearRes(prefab);
                    PanelMgs.Instance.OpenPanel<HintBox>("资源加载错误，请清空缓存后重试！");
                }
                break;
            case ImageTargetResourceType.Audio:
                AudioBtn.transform.parent.gameObject.SetActive(true);
                if (prefab.resWWW.bytes.Length > 0)
                {
                    audioSource.clip = prefab.resWWW.GetAudioClip();
                    audioSource.playOnAwake = false;
                    // Length is shown as mm:ss using truncation; for example, 125.7 s becomes "02"
                    // and "05", giving "02:05".
                    AudioLengTimeText.text = ((int)(audioSource.clip.length / 60)).ToString("00") + ":" + ((int)(audioSource.clip.length % 60)).ToString("00");
                }
                else
                {
                    ClearRes(prefab);
                    PanelMgs.Instance.OpenPanel<HintBox>("资源加载错误，请清空缓存后重试！");

                }
                break;
            case ImageTargetResourceType.Link:
                // Only stores the URL and shows the button; OnLinkBtnClick opens it.
                linkPath = prefab.text;
                LinkBtn.gameObject.SetActive(true);
                break;
            case ImageTargetResourceType.Text:
                MyText.text = prefab.text;

                // Three levels up from MyText is the TextScrollView object that Awake found it
                // through.
                MyText.transform.parent.parent.parent.gameObject.SetActive(true);
                break;
            case ImageTargetResourceType.Photo:
                if (prefab.resWWW.bytes.Length > 0)
                {


                    // The initial size only seeds the texture; LoadImage replaces it with the
                    // decoded image's size, so the sprite rect below covers the real picture.
                    Texture2D photoMap = new Texture2D(PhotoImage.mainTexture.width, PhotoImage.mainTexture.width);
                    try
                    {
                        photoMap.LoadImage(prefab.resWWW.bytes);
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogError(e.ToString());
                    }
                    Sprite photoSprite = Sprite.Create(photoMap, new Rect(0, 0, photoMap.width, photoMap.height), new Vector2(0.5f, 0.5f));

                    PhotoImage.sprite = photoSprite;
                    Photo.gameObject.SetActive(true);
                }
                else
                {

                    // Empty photo or model bytes only show a hint; unlike video and audio, the
                    // target is not torn down.
                    PanelMgs.Instance.OpenPanel<HintBox>("请联网后重试");
                }
                break;
            case ImageTargetResourceType.Model:
                if (prefab.resWWW.bytes.Length > 0)
                {

                    Object loadBundle = Util.LoadBundle(prefab.resWWW.bytes);
                    // Models are cached by asset name, so selecting the same model again reuses
                    // the existing instance and resets its scale, position and rotation.
                    if (modelList.Contains(loadBundle.name))
                    {
                        sceneModelDic[loadBundle.name].transform.localScale = Vector3.one * scaleIndex;
                        sceneModelDic[loadBundle.name].transform.localPosition = Vector3.zero;
                        sceneModelDic[loadBundle.name].transform.localRotation = Quaternion.identity;
                        sceneModelDic[loadBundle.name].SetActive(true);
                    }
                    else
                    {
                        // A new model is wrapped in an empty parent, then the wrapper is placed
                        // under model. SetParent keeps world pose, so only the wrapper's local
                        // position is reset afterwards. Its world rotation and scale stay as they
                        // were set above.
                        GameObject go = Instantiate(loadBundle as GameObject);

                        GameObject parent = new GameObject();
                        parent.transform.position = Vector3.zero;
                        parent.transform.rotation = Quaternion.identity;
                        parent.transform.localScale = Vector3.one;
                        go.transform.SetParent(parent.transform);
                        go.transform.localPosition = Vector3.zero;
                        go.transform.localRotation = Quaternion.identity;
                        go.transform.localScale = Vector3.one * scaleIndex;
                        parent.transform.SetParent(model);
                        parent.transform.localPosition = Vector3.zero;

                        // The name list and the dictionary are filled together; the Contains check
                        // above keeps Add from ever meeting a duplicate key.
                        sceneModelDic.Add(loadBundle.name, go);
                        modelList.Add(loadBundle.name);
                        go.AddComponent<ModelTouchMe>();
                    }
                }
                else
                {

                    PanelMgs.Instance.OpenPanel<HintBox>("请联网后重试");
                }
                break;
            default:
                break;
        }
    }

    IEnumerator setRot(GameObject go)
    {
        yield return new WaitForEndOfFrame();
        go.transform.localEulerAngles = new Vector3(90, 0, 0);
    }
    void Update()
    {
        // The loading image is shown only until the selected video becomes ready, then it gives
        // way to the play button. The next check hides that button again whenever no video is
        // ready.
        if (IsReadyOrPlay&&VideoLoadImage.activeSelf)
        {
            VideoButton.gameObject.SetActive(true);
            VideoLoadImage.SetActive(false);

        }
        if (!IsReadyOrPlay && VideoButton.gameObject.activeSelf)
        {
            VideoButton.gameObject.SetActive(false);
        }
        //音频播放时
        if (audioSource.clip && AudioSlider && isAudioPlay)
        {
            // The slider is a 0 to 1 fraction of the clip; for example, 30 s into a 120 s clip
            // gives 0.25.
            AudioSlider.value = audioSource.time / audioSource.clip.length;
            AudioProgressTimeText.text = ((int)(audioSource.time / 60)).ToString("00") + ":" + ((int)(audioSource.time % 60)).ToString("00");
            AudioLengTimeText.text = ((int)(audioSource.clip.length / 60)).ToString("00") + ":" + ((int)(audioSource.clip.length % 60)).ToString("00");
            // Reaching the clip's length, or the source stopping there, clears isAudioPlay and
            // restores the play icon, so the next tap starts playback again.
            if (audioSource.time >= audioSource.clip.length || !audioSource.isPlaying)
            {
                isAudioPlay = false;
                AudioBtn.GetComponent<Image>().sprite = SpriteManager.instance.audioPlaySp;
            }
        }
        // Inline video is paused whenever Util.IsFound turns false, and the button state is reset
        // to match.
        if (!Util.IsFound && mediaPlayer.Control.IsPlaying())
        {
            mediaPlayer.Pause();
            VideoButton.GetComponent<Image>().color = new Color(1f, 1f, 1f, 1f);
            isVideoPlay = false;
        }

        if (Util.PageResAllCount == Util.indexPageResCount)
        {
        }
    }

    private void OnEnable()
    {

        // Only the displayed progress is reset on re-enable; the audio source's playback position
        // is left as it was.
        if (audioSource.clip != null)
        {
            AudioSlider.value = 0;
            AudioProgressTimeText.text = "00:00";
        }
    }

    /// <summary>
    /// Pauses any playing video and audio when the canvas is hidden and resets the controls, so
    /// they show the paused state when it comes back.
    /// </summary>
    private void OnDisable()
    {
        if (mediaPlayer.Control.IsPlaying())
        {
            mediaPlayer.Pause();
            VideoButton.GetComponent<Image>().color = new Color(1f, 1f, 1f, 1f);
            isVideoPlay = false;
        }
        if (audioSource.clip && AudioSlider && isAudioPlay)
        {
            AudioSlider.value = 0;
            AudioProgressTimeText.text = "00:00";
            audioSource.Pause();
            AudioBtn.GetComponent<Image>().sprite = SpriteManager.instance.audioPlaySp;
            isAudioPlay = false;
        }
    }
    private void OnDestroy()
    {
        // Removes this instance from the shared static event so it isn't called after destruction.
        Util.OnGetByteFormWWWAction -= OnLoadRes;
    }
}
