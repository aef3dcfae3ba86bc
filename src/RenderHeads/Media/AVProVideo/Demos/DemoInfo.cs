/*
 * Holds an Inspector-set title, a multi-line description and a media player reference; it has no
 * behaviour.
 */
using UnityEngine;

namespace RenderHeads.Media.AVProVideo.Demos
{
    public class DemoInfo : MonoBehaviour
    {
		public string _title;

		[Multiline]
		public string _description;

		public MediaPlayer _media;
    }
}
