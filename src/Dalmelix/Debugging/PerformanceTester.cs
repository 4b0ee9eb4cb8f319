/*
 * Flies a Cinemachine camera along a spline for a set duration while recording frame rate, then
 * writes the samples to a CSV file and opens it. Test starts TestingEnumerator only when IsTesting
 * is false, so runs never overlap. The coroutine saves vSync and target frame rate, gives the
 * camera top priority and shows the info canvas, then puts every one of these back at the end.
 * SaveSamples adds min, max and average FPS above the per-frame rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Cinemachine;
using IngameDebugConsole;
using UnityEngine;
using UnityEngine.Splines;

namespace Dalmelix.Debugging
{
    public class PerformanceTester : MonoBehaviour
    {
        [SerializeField] 
        private Canvas _infoCanvas;
        [SerializeField]
        private SplineContainer _spline;
        [SerializeField]
        private CinemachineVirtualCamera _camera;
        [SerializeField] 
        private float _testDuration = 30f;

        public bool IsTesting { get; set; }

        private void Awake()
        {
            _infoCanvas.enabled = false;
            // A negative priority keeps this camera from taking over the view until a test raises
            // it to 10000.
            _camera.Priority = -1;
        }

        public void Test()
        {
            if(IsTesting)
                return;
            
            StartCoroutine(TestingEnumerator());
        }

        private IEnumerator TestingEnumerator()
        {
            IsTesting = true;
            DebugLogManager.Instance.HideLogWindow();
            
            int vs = QualitySettings.vSyncCount;
            int fps = Application.targetFrameRate;
            
            QualitySettings.vSyncCount = 0;
            // vSync is turned off so frame rate is capped at 120 rather than at the display
            // refresh rate.
            Application.targetFrameRate = 120;
            
            CapacityList<float> _fpsCounter = new CapacityList<float>(5);
            List<SampleData> sampleData = new List<SampleData>();
            _camera.Priority = 10000;
            _infoCanvas.enabled = true;

            float progress = 0f;
            _camera.transform.position = _spline.EvaluatePosition(progress);
            _camera.transform.rotation = Quaternion.LookRotation(Vector3.forward, _spline.EvaluateUpVector(progress));

            yield return new WaitForSeconds(0.5f);
            
            // Fills the frame-time buffer before sampling so the first Average() has data to work
            // on.
            for (int i = 0; i < _fpsCounter.Capacity; i++)
            {
                _fpsCounter.Add(Time.deltaTime);
                
                yield return null;
            }

            while (progress < 1)
            {
                // Progress grows by frame time over duration: with 30 s and 60 fps, each frame
                // adds about 0.0167 / 30 ≈ 0.00056, so the run takes about 1800 frames.
                progress += Time.deltaTime / _testDuration;
                
                _camera.transform.position = _spline.EvaluatePosition(progress);
                _camera.transform.rotation = Quaternion.LookRotation(_spline.EvaluateTangent(progress), _spline.EvaluateUpVector(progress));
                
                sampleData.Add(new SampleData
                {
                    Time = progress * _testDuration,
                    FPS = 1 / _fpsCounter.Average(),
                    Position = _camera.transform.position,
                    Rotation = _camera.transform.eulerAngles
                });
                
                _fpsCounter.Add(Time.deltaTime);
                
                yield return null;
            }
            
            SaveSamples(sampleData);
            
            QualitySettings.vSyncCount = vs;
            Application.targetFrameRate = fps;
            
            _camera.Priority = -1;
            _infoCanvas.enabled = false;
            IsTesting = false;
        }

        private void SaveSamples(List<SampleData> sampleData)
        {
            // The sampling loop always runs at least once because progress starts at 0, so Min,
            // Max and Average never see an empty list.
            float minFPS = sampleData.Min(x => x.FPS); 
            float maxFPS = sampleData.Max(x => x.FPS); 
            float avgFPS = sampleData.Average(x => x.FPS);
            
            // File-time ticks make the file name differ between runs started at different moments.
            long curData = DateTime.Now.ToFileTime();
            string fileName = "TestSamples_" + curData + ".csv";
            
            string path = Path.Combine(Application.persistentDataPath, "Tests");
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            
            string fullPath = Path.Combine(path, fileName);

            StringBuilder sb = new StringBuilder();
            
            // Fields are separated by semicolons because Vector3 text such as (1.00, 2.00, 3.00)
            // contains commas; the summary row and a blank line come before the per-frame rows.
            sb.AppendLine("Time;FPS;Position;Rotation");
            sb.AppendLine($"Min FPS;{minFPS};Max FPS;{maxFPS};Avg FPS;{avgFPS}");
            sb.AppendLine(string.Empty);

            foreach (SampleData data in sampleData)
            {
                sb.AppendLine($"{data.Time};{data.FPS};{data.Position};{data.Rotation}");
            }
            
            File.WriteAllText(fullPath, sb.ToString());
            
            // Hands the file path to the operating system, which opens it in its default program
            // for CSV files.
            Application.OpenURL(fullPath);    
        }

        /// <summary>
        /// One row of the CSV, recorded once per sampled frame.
        /// </summary>
        private class SampleData
        {
            public float Time;
            public float FPS;
            public Vector3 Position;
            public Vector3 Rotation;
        }
    }
}
