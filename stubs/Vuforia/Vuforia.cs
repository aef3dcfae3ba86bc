// Stand-in for the Vuforia AR engine and its camera. A dataset is the XML beside its .dat; loading
// it puts one scene-root object with an ImageTargetBehaviour per ImageTarget entry. The camera
// starts on the first frame of a scene; the player's "see NAME"/"lose NAME" commands stand in for
// the camera finding and losing a printed page.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

namespace Vuforia
{
    public static class VuforiaUnity
    {
        /// <summary>
        /// Only absolute storage exists in this stub, while Vuforia also offers app and
        /// app-resource storage types.
        /// </summary>
        public enum StorageType { STORAGE_ABSOLUTE }
    }

    public interface ITrackableEventHandler
    {
        void OnTrackableStateChanged(TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus);
    }

    public class Trackable { }

    public class TrackableBehaviour : MonoBehaviour
    {
        public enum Status { NO_POSE, DETECTED, TRACKED, EXTENDED_TRACKED }
        internal readonly List<ITrackableEventHandler> handlers = new List<ITrackableEventHandler>();
        internal DataSet dataSet;
        public string TrackableName { get; internal set; }
        public Trackable Trackable { get; internal set; }
        internal Status CurrentStatus { get; set; }
        public void RegisterTrackableEventHandler(ITrackableEventHandler handler) { if (!handlers.Contains(handler)) handlers.Add(handler); }
    }

    public class ImageTargetBehaviour : TrackableBehaviour
    {
        /// <summary>
        /// SetWidth returns true and leaves the target unchanged in this stub, whereas Vuforia
        /// rescales the image target to the given width.
        /// </summary>
        public bool SetWidth(float width) { return true; }
    }

    public class DataSet
    {
        internal readonly List<TrackableBehaviour> behaviours = new List<TrackableBehaviour>();
        public string Path { get; private set; }

        public bool Load(string path, VuforiaUnity.StorageType storageType)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path) || !File.Exists(System.IO.Path.ChangeExtension(path, ".dat"))) return false;
            XDocument doc;
            try { doc = XDocument.Load(path); } catch (Exception) { return false; }
            Path = path;
            foreach (var el in doc.Descendants("ImageTarget"))
            {
                string name = (string)el.Attribute("name");
                var go = new GameObject(name);
                var b = go.AddComponent<ImageTargetBehaviour>();
                b.TrackableName = name;
                b.Trackable = new Trackable();
                b.dataSet = this;
                behaviours.Add(b);
            }
            return true;
        }
    }

    public abstract class Tracker
    {
        public bool IsActive { get; private set; }
        public bool Start() { IsActive = true; return true; }
        public void Stop() { IsActive = false; }
    }

    public class ObjectTracker : Tracker
    {
        internal readonly List<DataSet> dataSets = new List<DataSet>();
        internal readonly List<DataSet> active = new List<DataSet>();
        public DataSet CreateDataSet() { var d = new DataSet(); dataSets.Add(d); return d; }
        public bool ActivateDataSet(DataSet d) { if (d == null || !dataSets.Contains(d)) return false; if (!active.Contains(d)) active.Add(d); return true; }
        public bool DeactivateDataSet(DataSet d) { return active.Remove(d); }
        /// <summary>
        /// The destroyGameObjects flag is ignored here, so the behaviours' objects stay in the
        /// scene, unlike Vuforia, which destroys them when the flag is true.
        /// </summary>
        public bool DestroyDataSet(DataSet d, bool destroyGameObjects) { active.Remove(d); return dataSets.Remove(d); }
        public IEnumerable<DataSet> GetDataSets() { return dataSets.ToList(); }
        public void DestroyAllDataSets(bool destroyTrackables)
        {
            foreach (var b in dataSets.SelectMany(d => d.behaviours)) if (destroyTrackables && b) UnityEngine.Object.Destroy(b.gameObject);
            dataSets.Clear(); active.Clear();
        }
    }

    public class StateManager
    {
        public IEnumerable<TrackableBehaviour> GetTrackableBehaviours()
        {
            return VuforiaRuntime.tracker.dataSets.SelectMany(d => d.behaviours).Where(b => b).ToList();
        }
        public void DestroyTrackableBehavioursForTrackable(Trackable trackable, bool destroyGameObjects = true)
        {
            foreach (var d in VuforiaRuntime.tracker.dataSets)
                foreach (var b in d.behaviours.Where(x => x.Trackable == trackable).ToList())
                {
                    d.behaviours.Remove(b);
                    UnityEngine.Object.Destroy(destroyGameObjects ? (UnityEngine.Object)b.gameObject : b);
                }
        }
    }

    public class TrackerManager
    {
        public static TrackerManager Instance { get { VuforiaRuntime.Check(); return VuforiaRuntime.trackerManager; } }
        public T GetTracker<T>() where T : Tracker { return VuforiaRuntime.tracker as T; }
        public StateManager GetStateManager() { return VuforiaRuntime.stateManager; }
    }

    public class VuforiaARController
    {
        public static VuforiaARController Instance { get { VuforiaRuntime.Check(); return VuforiaRuntime.controller; } }
        public void RegisterVuforiaStartedCallback(Action callback)
        {
            if (VuforiaRuntime.started) callback();
            else VuforiaRuntime.startedCallbacks.Add(callback);
        }
        public void UnregisterVuforiaStartedCallback(Action callback) { VuforiaRuntime.startedCallbacks.Remove(callback); }
    }

    public class CameraDevice
    {
        public static CameraDevice Instance { get { VuforiaRuntime.Check(); return VuforiaRuntime.camera; } }
        bool active;
        /// <summary>
        /// Start always succeeds here and opens no device, while Vuforia's returns false when the
        /// camera cannot be started.
        /// </summary>
        public bool Start() { active = true; return true; }
        public bool Stop() { active = false; return true; }
        public bool IsActive() { return active; }
    }

    /// <summary>The stand-in's state, new for every scene.</summary>
    public static class VuforiaRuntime
    {
        internal static ObjectTracker tracker;
        internal static StateManager stateManager;
        internal static TrackerManager trackerManager;
        internal static VuforiaARController controller;
        internal static CameraDevice camera;
        internal static List<Action> startedCallbacks;
        internal static bool started;
        static int generation = -1;

        internal static void Check() { if (generation != UnityEngine.Player.SceneGeneration) Reset(); }
        public static void Reset()
        {
            generation = UnityEngine.Player.SceneGeneration;
            tracker = new ObjectTracker();
            stateManager = new StateManager();
            trackerManager = new TrackerManager();
            controller = new VuforiaARController();
            camera = new CameraDevice();
            startedCallbacks = new List<Action>();
            started = false;
        }

        public static void OnFrame()
        {
            Check();
            if (started) return;
            started = true;
            camera.Start();
            tracker.Start();
            foreach (var cb in startedCallbacks.ToList())
            {
                try { cb(); } catch (Exception e) { Debug.LogException(e); }
            }
        }

        /// <summary>The camera sees (or loses) the image target of that trackable name.</summary>
        public static void See(string name, bool seen)
        {
            Check();
            var targets = stateManager.GetTrackableBehaviours().Where(b => b.TrackableName == name).ToList();
            if (targets.Count == 0) { Debug.Log("vuforia: no target " + name); return; }
            foreach (var b in targets)
            {
                if (seen && !(tracker.IsActive && tracker.active.Contains(b.dataSet))) { Debug.Log("vuforia: not tracking " + name); continue; }
                var prev = b.CurrentStatus;
                b.CurrentStatus = seen ? TrackableBehaviour.Status.TRACKED : TrackableBehaviour.Status.NO_POSE;
                foreach (var h in b.handlers.ToList())
                {
                    try { h.OnTrackableStateChanged(prev, b.CurrentStatus); } catch (Exception e) { Debug.LogException(e); }
                }
            }
        }
    }
}
