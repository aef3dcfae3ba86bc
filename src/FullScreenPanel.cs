/*
 * Shows one photo or one video full screen on the Toast layer, as chosen by the arguments given to
 * Init. OnShowing finds its child objects, hides the Forward canvas and the camera's second child,
 * and either sizes the photo at once or opens the video file and starts it playing. Update waits
 * until the player reports a duration, then sizes the video area a single time, shows its controls
 * and pauses. After that, each frame keeps the progress slider and time labels in step with
 * playback. OnClosed brings back the objects that OnShowing hid.
 */
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using UnityEngine.UI;
/// <summary>
/// 查看 大图 对象
/// </summary>
public class FullScreenPanel : PanelBase
{
    private Button ReturnBtn;
    private Image FullPhoto;
    private Button FullVideoBtn;
    private MediaPlayer FullmediaPlayer;
    private RectTransform VideoUGUI;
    private Transform VideoProgress;
    private Slider VideoProgressSlider;
    private Text VideoProgressText;
    private Text VideoLenghtText;

    private float _setVideoSeekSliderValue;
    private Image FullVideoImage;
    private bool isVideoPlay;

    private bool isPhoto;

    private Sprite sp;

    private string videoPath;

    private GameObject ForwardObj;

    private GameObject VideoLoadImage;

    /// <summary>
    /// Starts true and is cleared the first time Update sees a positive duration, so the video
    /// layout and the reveal of the controls run only once.
    /// </summary>
    private bool isSetSizeVideo=true;

    private Vector2 ScreenCanvasScale;

    public override void Init(params object[] args)
    {
        base.Init(args);

        layer = PanelLayer.Toast;
        // args[0] picks photo or video, and args[1] is then the Sprite or the video path. With no
        // arguments isPhoto stays false, so OnShowing takes the video branch.
        if (args.Length > 0)
        {
            isPhoto = (bool)args[0];
            if (isPhoto)
            {
                sp = (Sprite)args[1];
            }
            else
            {
                videoPath = args[1].ToString();
            }
        }

    }

    public override void OnShowing()
    {
        base.OnShowing();
        Transform trs = panelObj.transform;
        ReturnBtn = trs.Find("ReturnButton").GetComponent<Button>();

        FullPhoto = trs.Find("Photo/Photo").GetComponent<Image>();

        FullVideoBtn = trs.Find("Video/VideoButton").GetComponent<Button>();
        FullVideoImage = trs.Find("Video/VideoButton/Image").GetComponent<Image>();
        FullmediaPlayer = trs.Find("Video/VideoPlayer").GetComponent<MediaPlayer>();
        VideoUGUI = trs.Find("Video/VideoUGUI").GetComponent<RectTransform>();
        VideoLoadImage = trs.Find("Video/Load").gameObject;

        VideoProgress = trs.Find("Video/Progress");
        VideoProgressSlider = VideoProgress.Find("Slider").GetComponent<Slider>();
        VideoProgressText = VideoProgress.Find("ProgressText").GetComponent<Text>();
        VideoLenghtText = VideoProgress.Find("LenghtText").GetComponent<Text>();
        ForwardObj = GameObject.Find("UICanvas/Forward");
        // Fixed reference size in canvas units that every photo and video size below is derived
        // from, whatever the real screen size is.
        ScreenCanvasScale = new Vector2(1024,1820);
        //判断显示的内容
        if (isPhoto)
        {
            FullPhoto.gameObject.transform.parent.gameObject.SetActive(true);
            //判断是否为空
            if (sp != null)
            {
                FullPhoto.sprite = sp;

                //设置图片宽高
                Vector2 size = Vector2.zero;
                Debug.Log(Screen.width + "=======================");
                // Landscape or square images fill the 1024 width and keep their aspect. A
                // 2000x1000 image becomes 1024x512. Portrait images take 1820/1.3 = 1400 in
                // height, so a 1000x2000 image becomes 700x1400.
                if (sp.texture.width >= sp.texture.height)
                {
                    size = new Vector2(ScreenCanvasScale.x, ScreenCanvasScale.x * sp.texture.height / sp.texture.width);
                    Debug.Log(size);
                }
                else
                {
                    size = new Vector2(ScreenCanvasScale.y * sp.texture.width / sp.texture.height / 1.3f, ScreenCanvasScale.y / 1.3f);
                }
                FullPhoto.GetComponent<RectTransform>().sizeDelta = size;
                FullPhoto.transform.parent.GetComponent<RectTransform>().sizeDelta = size;
            }
        }
        else
        {
            FullmediaPlayer.m_VideoPath = videoPath;
            // The video starts playing here, but its layout waits for Update, because the texture
            // size and duration only exist once the player has loaded the file.
            FullmediaPlayer.OpenVideoFromFile(MediaPlayer.FileLocation.AbsolutePathOrURL, FullmediaPlayer.m_VideoPath, false);
            FullmediaPlayer.Control.Seek(0.2f);
            FullmediaPlayer.Control.Play();
            FullVideoBtn.transform.parent.gameObject.SetActive(true);

        }
        //监听 按钮的点击事件
        ReturnBtn.onClick.AddListener(OnCloseBtnClick);
        FullVideoBtn.onClick.AddListener(OnFullVideoBtnClick);
        VideoProgressSlider.onValueChanged.AddListener((float a) => { OnVideoSiderChanged(FullmediaPlayer); });

        // Hidden while this panel is open and shown again in OnClosed.
        ForwardObj.SetActive(false);

        if (Camera.main.transform.childCount > 1)
        {
            Camera.main.transform.GetChild(1).gameObject.SetActive(false);
        }

        VideoUGUI.gameObject.SetActive(false);
        VideoProgress.gameObject.SetActive(false);
        FullVideoBtn.gameObject.SetActive(false);
    }

    public override void Update()
    {
        base.Update();
        if (FullmediaPlayer != null)
        {
            if (!string.IsNullOrEmpty(FullmediaPlayer.m_VideoPath))
            {
                // A positive duration is taken as the sign that the file has loaded. If the
                // texture is still null, size stays zero.
                if (FullmediaPlayer.Info.GetDurationMs() > 0f && isSetSizeVideo)
                {
                    isSetSizeVideo = false;
                    Texture tex = FullmediaPlayer.TextureProducer.GetTexture();
                    Vector2 size = Vector2.zero;
                    if (tex != null)
                    {
                        // A 1920x1080 video gets 1024x576. A 1080x1920 video gets about
                        // 682.5x1213.3, using a divisor of 1.5 rather than the photo's 1.3.
                        if (tex.width > tex.height)
                        {
                            size = new Vector2(ScreenCanvasScale.x, ScreenCanvasScale.x * tex.height / tex.width);
                        }
                        else
                        {
                            size = new Vector2(ScreenCanvasScale.y * tex.width / tex.height / 1.5f, ScreenCanvasScale.y / 1.5f);
                        }
                    }
                    VideoUGUI.sizeDelta = size;
                    FullVideoBtn.GetComponent<RectTransform>().sizeDelta = size;
                    // Puts the progress bar 30 units below the bottom edge of the video. For a
                    // height of 576 that is y = -318.
                    VideoProgress.localPosition = new Vector3(0, -(size.y / 2) - 30, 0);
                    // The duration in ms is truncated to an int first and then turned into seconds
                    // as a float.
                    VideoLenghtText.text = Helper.GetTimeString((int)FullmediaPlayer.Info.GetDurationMs() / 1000f);
                    VideoProgressText.text = Helper.GetTimeString((int)FullmediaPlayer.Control.GetCurrentTimeMs() / 1000f);

                    VideoLoadImage.SetActive(false);
                    VideoUGUI.gameObject.SetActive(true);
                    VideoProgress.gameObject.SetActive(true);
                    FullVideoBtn.gameObject.SetActive(true);
                 
                    // Stops on the first frame shown, so playback waits for the play button.
                    // isVideoPlay is still false here, which matches this paused state.
                    FullmediaPlayer.Control.Pause();
                }
            }
        }
      
        if (FullmediaPlayer && !string.IsNullOrEmpty(FullmediaPlayer.m_VideoPath))
        {
            OnVideoSeekSlider();
        }

    }


    void OnCloseBtnClick()
    {
        PanelMgs.Instance.ClosePanel(PanelLayer.Toast,"fullscreenpanel");
    }


    void OnVideoBtnClick(string videoPath)
    {
        FullmediaPlayer.m_VideoPath = videoPath;
        FullmediaPlayer.OpenVideoFromFile(MediaPlayer.FileLocation.AbsolutePathOrURL, FullmediaPlayer.m_VideoPath, false);
        FullVideoBtn.transform.parent.gameObject.SetActive(true);
        FullmediaPlayer.Control.Seek(0.2f);
        FullmediaPlayer.Control.Play();
        FullmediaPlayer.Control.Pause();

    }
    void OnFullVideoBtnClick()
    {
        // Both checks read isVideoPlay before it is flipped, so only one of them runs per click.
        // The icon is transparent while playing and opaque while paused.
        if (FullmediaPlayer && !isVideoPlay)
        {
            FullmediaPlayer.Play();
            FullVideoImage.color = new Color(1, 1, 1, 0);
        }
        if (FullmediaPlayer && isVideoPlay)
        {
            FullmediaPlayer.Pause();
            FullVideoImage.color = new Color(1, 1, 1, 1);
        }
        isVideoPlay = !isVideoPlay;
    }


    private void OnVideoSiderChanged(MediaPlayer player)
    {
        
    }
    private void OnVideoSeekSlider()
    {
        // The slider is set to the stored fraction on every frame, so any other value, including
        // one from dragging, is replaced on the next frame.
        if (FullmediaPlayer && VideoProgressSlider && (VideoProgressSlider.value != _setVideoSeekSliderValue))
        {
            VideoProgressSlider.value = _setVideoSeekSliderValue;
        }

        if (FullmediaPlayer && VideoProgressSlider && isVideoPlay)
        {
            VideoProgressText.text = Helper.GetTimeString((int)FullmediaPlayer.Control.GetCurrentTimeMs() / 1000f);
            VideoLenghtText.text = Helper.GetTimeString((int)FullmediaPlayer.Info.GetDurationMs() / 1000f);
            // Fraction of the video played so far, from 0 to 1. For example, 3000 ms of 12000 ms
            // gives 0.25.
            _setVideoSeekSliderValue = FullmediaPlayer.Control.GetCurrentTimeMs() / FullmediaPlayer.Info.GetDurationMs();

            // The end is detected by comparing the formatted texts: once the current time's text
            // appears within the length's text, playback counts as finished. It then returns to
            // the paused state with the icon shown, zeroes the slider and seeks back to the start.
            if (VideoLenghtText.text.Contains(VideoProgressText.text))
            {
                Debug.Log("播放到最后");
                isVideoPlay = !isVideoPlay;
                FullVideoImage.color = new Color(1, 1, 1, 1);

                VideoProgressText.text = Helper.GetTimeString(0);
                _setVideoSeekSliderValue = 0;
                FullmediaPlayer.Control.Pause();
                FullmediaPlayer.Control.Seek(0);
            }
        }
    }

    //窗体的关闭事件
    public override void OnClosed()
    {
        base.OnClosed();

        //清除内存，优化处理
        Resources.UnloadUnusedAssets();
        // Undoes the hiding done in OnShowing. The same childCount > 1 guard is needed, because
        // index 1 only exists when there are at least two children.
        ForwardObj.SetActive(true);
        if (Camera.main.transform.childCount > 1)
        {
            Camera.main.transform.GetChild(1).gameObject.SetActive(true);
        }
    }

}
