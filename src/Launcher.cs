/*
 * Shows an external process's progress, using two named pipes: it reads one JSON message per line
 * from the "-In" pipe and writes a quit message to the "-Out" pipe. Start connects both pipes and
 * begins one asynchronous line read. Each frame, Update checks that read, handles the message,
 * then starts the next read, so only one read is ever pending. A progress message starts a
 * one-second animation that Update advances through the _progressPercent setter.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using System.IO.Pipes;
using System.IO;
using System.Threading.Tasks;
using System;

public class Launcher : MonoBehaviour
{
    [SerializeField] private Text _percentText;
    [SerializeField] private Text _downloadSpeedText;
    [SerializeField] private Text _errorText;
    [SerializeField] private Text _logFileText;

    [SerializeField] private Image _progressImage;

    private Task<string> _readTask;

    private string _logs;

    // Start is called before the first frame update
    void Start()
    {
        var pipename = "DMHub-Launcher";

        var args = Environment.GetCommandLineArgs();
        // Stops at Length - 1 so args[i+1] stays in range; if --pipename appears twice, the last
        // value wins.
        for (int i = 0; i < args.Length - 1; ++i)
        {
            if (args[i] == "--pipename")
            {
                pipename = args[i+1];
            }
        }

        _inpipe = new NamedPipeClientStream(".", pipename + "-In",
   PipeDirection.In);
        _outpipe = new NamedPipeClientStream(".", pipename + "-Out",
   PipeDirection.Out);
        // Connect waits at most 100 ms and throws if no server is listening, so the other process
        // must create its pipes first.
        _inpipe.Connect(100);
        _outpipe.Connect(100);

        _reader = new StreamReader(_inpipe);
        _writer = new StreamWriter(_outpipe);
        _writer.AutoFlush = true;

        _readTask = _reader.ReadLineAsync();

        _percentText.text = "0%";

        _progressImage.GetComponent<RectTransform>().anchorMax = new Vector2(0, 1);
        _progressPercent = 0;
    }

    /// <summary>
    /// JsonUtility fills these fields by name; fields missing from a line keep their defaults, so
    /// percent is 0 and strings are null.
    /// </summary>
    [Serializable]
    private class Message
    {
        public string type;
        public float percent;
        public float downloadSpeed;
        public string message;
        public string logs;
    }

    // Update is called once per frame
    void Update()
    {
        if (_logs != null && Input.GetKeyDown(KeyCode.F3))
        {
            Debug.Log("Execute process start: " + _logs);
            Process.Start(_logs);
        }

        if (_inpipe.IsConnected && _readTask.IsCompleted)
        {
            // The task has already completed, so Wait does not block; it rethrows any read
            // exception here.
            _readTask.Wait();

            var linestr = _readTask.Result;

            // ReadLineAsync returns null at end of stream, meaning the other process closed its
            // end of the pipe.
            if (linestr == null)
            {
                Debug.Log("Underlying process terminated, exiting.");
                Process.GetCurrentProcess().Kill();
                return;
            }

            Debug.Log("Read line: " + linestr);
            if (!string.IsNullOrEmpty(linestr))
            {
                var message = JsonUtility.FromJson<Message>(linestr);

                if (message != null)
                {
                    if (!string.IsNullOrEmpty(message.logs))
                    {
                        _logs = message.logs;
                    }

                    if (message.type == "progress")
                    {
                        if (message.downloadSpeed <= 0)
                        {
                            _downloadSpeedText.text = "Connecting...";
                        }
                        else
                        {
                            // With "#.#", a speed of 12 shows as "12MB/s" and 0.5 shows as
                            // ".5MB/s".
                            _downloadSpeedText.text = message.downloadSpeed.ToString("#.#") + "MB/s";
                        }
                        _progressLerpStart = Time.time;
                        _progressLerpEnd = _progressLerpStart + 1;
                        // Starting from the value on screen keeps the bar continuous when a new
                        // target arrives mid-animation.
                        _progressLerpInitial = _currentProgressPercent;
                        _progressLerpTarget = message.percent;

                    } else if (message.type == "quit")
                    {
                        Process.GetCurrentProcess().Kill();
                        return;
                    }
                    else if (message.type == "error")
                    {
                        _errorText.text = message.message;
                        if (_errorText.text != "")
                        {
                            _logFileText.gameObject.SetActive(true);
                        }
                    }
                }
            }

            _readTask = _reader.ReadLineAsync();
        }

        if (_progressLerpStart > 0)
        {
            // Mathf.Lerp clamps t to 0..1, so the bar holds at the target after one second.
            // Example: start 5s, initial 0.2, target 0.6; at 5.5s t is 0.5 and the bar shows 0.4.
            _progressPercent = Mathf.Lerp(_progressLerpInitial, _progressLerpTarget, (Time.time - _progressLerpStart) / (_progressLerpEnd - _progressLerpStart));
        }
    }

    float _progressPercent
    {
        set
        {
            _progressImage.GetComponent<RectTransform>().anchorMax = new Vector2(value, 1);
            // The cast truncates, so a value of 0.456 shows as "45%".
            _percentText.text = string.Format("{0}%", (int)(value * 100));
            _currentProgressPercent = value;
        }
    }

    void OnApplicationQuit()
    {
        if (_writer != null)
        {
            Debug.Log("Write quit message");
            // AutoFlush sends this line at once, before the process is killed below.
            _writer.WriteLine(JsonUtility.ToJson(new Message()
            {
                type = "quit"
            }));

        }

        Process.GetCurrentProcess().Kill();
    }

    private NamedPipeClientStream _inpipe;
    private NamedPipeClientStream _outpipe;
    private StreamReader _reader;
    private StreamWriter _writer;


    private float _progressLerpStart = 0;
    private float _progressLerpEnd = 0;
    private float _progressLerpInitial = 0;
    private float _progressLerpTarget = 0;

    private float _currentProgressPercent = 0;
}
