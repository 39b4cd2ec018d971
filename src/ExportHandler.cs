/*
 * Runs an external encoder program from StreamingAssets in two ways: a background export of the
 * loaded video for the selected display model, and a blocking compliance check whose JSON report
 * is parsed into the nested serializable classes. During an export, output arrives on process
 * reader threads. Progress, popups and button state are passed back through fields guarded by
 * progressLock, or through PopupManager.ShowThreadSafe, and Update applies them on the main
 * thread. currentProcess holds the one running export, which is killed before a new run starts and
 * when the object is destroyed or the app quits. The export folder comes from the input field and
 * falls back to the input video's folder after a popup.
 */
using System.Diagnostics;
using System.IO;
using System.Text;
using ArtificeToolkit.Runtime.SerializedDictionary;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System;


public class ExportHandler : MonoBehaviour
{
    /// <summary>
    /// Resolved under StreamingAssets on every read, so hldEncoderFilePath is normally relative to
    /// that folder; Path.Combine returns the second part unchanged when it is rooted.
    /// </summary>
    public string HldEncoderPath => Path.Combine(Application.streamingAssetsPath, hldEncoderFilePath);
    /// <summary>
    /// Filled by JsonUtility from the encoder's validation output, which maps by field name, so
    /// these snake_case names must match the JSON keys exactly; unmatched keys leave fields at
    /// their defaults.
    /// </summary>
    [System.Serializable]
    public class ValidationReport
    {
        public string validation_date;
        public string preset;
        /// <summary>
        /// Only total_files and compliant are read in this class, for the log line after parsing.
        /// </summary>
        public int total_files;
        public int compliant;
        public int non_compliant;
        public ValidationFile[] files;

        /// <summary>
        /// A property, so JsonUtility ignores it; false when the array is null or empty.
        /// </summary>
        public bool HasFiles => files != null && files.Length > 0;
    }

    [System.Serializable]
    public class ValidationFile
    {
        public string path;
        public string filename;
        public bool compliant;
        public ValidationChecks checks;
    }

    [System.Serializable]
    public class ValidationChecks
    {
        public ValidationCheck resolution;
        public ValidationCheck codec;
        public ValidationCheck video_tag;
        public ValidationCheck audio_samplerate;
    }

    [System.Serializable]
    public class ValidationCheck
    {
        /// <summary>
        /// Both values are kept as the strings the encoder reports, and passed is the encoder's
        /// verdict, not recomputed here.
        /// </summary>
        public string expected;
        public string actual;
        public bool passed;
    }

    // UI References
    public TMP_InputField exportPathInput;


    // Paths
    public string hldEncoderFilePath;

    // HLD Model Paths
    public SerializedDictionary<HLDSelector.HLD, string> hldModelNames;

    // HLD Selector
    public HLDSelector hldSelector;

    // Video Loader
    public VideoLoader videoLoader;

    // Export Button
    public Button exportButton;

    // Progress UI
    public GameObject exportProgressGroup;
    public Slider exportProgressSlider;
    public TMP_Text exportProgressPercentText;

    // Threading
    private readonly object progressLock = new object();
    /// <summary>
    /// Set just before Start; the Exited handler subtracts it to get the elapsed seconds sent to
    /// analytics.
    /// </summary>
    private DateTime processingStartTime;
    private bool isProcessing;
    /// <summary>
    /// The predicted output file shown in the success popup; the encoder itself receives only the
    /// folder.
    /// </summary>
    private string lastExportedFilePath;
    /// <summary>
    /// Snapshotted when a run starts, together with currentHldModel, so the Exited handler's
    /// analytics describe that run even if the selection changes meanwhile.
    /// </summary>
    private string currentInputPath;
    private string currentHldModel;
    /// <summary>
    /// Holds the stderr lines of the current run only; it is cleared before each start and sent
    /// with failure analytics.
    /// </summary>
    private StringBuilder lastErrorOutput = new StringBuilder();
    /// <summary>
    /// This field and the three flags below are written by background threads and read once by
    /// Update, all under progressLock.
    /// </summary>
    private float pendingProgress;
    private bool hasProgressUpdate;
    private bool shouldHideProgressGroup;
    private bool shouldEnableExportButton;
    /// <summary>
    /// The running export process, or null when no export is tracked.
    /// </summary>
    private Process currentProcess;


    void Start()
    {

    }

    /// <summary>
    /// Each flag is one-shot: it is applied and cleared in the same locked block, so several
    /// progress writes between frames show only the latest value.
    /// </summary>
    void Update()
    {
        // Handle progress updates on main thread
        lock (progressLock)
        {
            if (hasProgressUpdate)
            {
                exportProgressSlider.value = pendingProgress;
                // F0 rounds the percentage, so 0.256 is shown as "26%".
                exportProgressPercentText.text = $"{(pendingProgress * 100):F0}%";
                hasProgressUpdate = false;
            }
            
            if (shouldHideProgressGroup)
            {
                exportProgressGroup.SetActive(false);
                shouldHideProgressGroup = false;
            }

            if (shouldEnableExportButton)
            {
                exportButton.interactable = true;
                shouldEnableExportButton = false;
            }
        }
    }

    void OnDestroy()
    {
        KillCurrentProcess();
    }

    void OnApplicationQuit()
    {
        KillCurrentProcess();
    }

    /// <summary>
    /// The finally block clears the field even when Kill or Dispose throws. A process that has
    /// already exited is left for its own Exited handler to dispose.
    /// </summary>
    private void KillCurrentProcess()
    {
        if (currentProcess != null && !currentProcess.HasExited)
        {
            try
            {
                UnityEngine.Debug.Log("[ExportHandler] Killing HLD Encoder process...");
                currentProcess.Kill();
                currentProcess.Dispose();
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogWarning($"[ExportHandler] Failed to kill process: {ex.Message}");
            }
            finally
            {
                currentProcess = null;
            }
        }
    }

    public string GetInputPath()
    {
        return videoLoader.videoPath;
    }

    public string GetExportPath()
    {
        return exportPathInput.text;
    }

    /// <summary>
    /// Maps the active display model to the model name passed as --model, through the hldModelNames
    /// table.
    /// </summary>
    public string GetHldModel()
    {
        return hldModelNames[hldSelector.GetCurrentHLD()];
    }

    /// <summary>
    /// Wraps a value as one command-line argument using the usual Windows rules: backslashes before
    /// a quote are doubled and the quote is escaped, then trailing backslashes are doubled so they
    /// can't escape the closing quote. Null becomes an empty quoted argument.
    /// </summary>
    private static string QuoteArgument(string value)
    {
        if (value == null)
        {
            return "\"\"";
        }
        // Example: a"b becomes a\"b, and x\"y becomes x\\\"y.
        string escaped = System.Text.RegularExpressions.Regex.Replace(value, @"(\\*)""", "$1$1\\\"");
        // Example: C:\out\ becomes C:\out\\, so the wrapped "C:\out\\" ends with a literal
        // backslash and a real closing quote.
        escaped = System.Text.RegularExpressions.Regex.Replace(escaped, @"(\\+)$", "$1$1");
        return "\"" + escaped + "\"";
    }

    /// <summary>
    /// Opens a single-selection folder dialog that starts at the current field text; returns the
    /// first chosen folder, or null when the array is empty.
    /// </summary>
    private string PickExportPath()
    {
        // Open a folder dialog
        string[] paths = SFB.StandaloneFileBrowser.OpenFolderPanel("Select Export Folder", exportPathInput.text, false);
        UnityEngine.Debug.Log("Selected export path: " + paths);
        // Check the array to see if the user actually selected a folder
        if (paths.Length > 0)
        {
            return paths[0];
        }
        return null;
    }

    public void OnPickExportPathButtonClicked()
    {
        string selectedPath = PickExportPath();
        // A null or empty result leaves the field untouched, so cancelling the dialog does not
        // clear it.
        if (!string.IsNullOrEmpty(selectedPath))
        {
            exportPathInput.text = selectedPath;
        }
    }

    public void OpenExportLocation()
    {
        string exportPath = exportPathInput.text;
        if (string.IsNullOrEmpty(exportPath))
        {
            UnityEngine.Debug.LogError("Export path is empty. Please select a valid folder.");
            return;
        }

        Application.OpenURL("file://" + exportPath);
    }

    /// <summary>
    /// Opens the folder that holds Unity's player log; used as the failure popup's primary action.
    /// </summary>
    public void OpenLogFolder()
    {
        string logFolder = Path.GetDirectoryName(Application.consoleLogPath);
        if (!string.IsNullOrEmpty(logFolder))
        {
            Application.OpenURL("file://" + logFolder);
        }
    }

    /// <summary>
    /// Validates the export folder, checks that the encoder exists, then starts it asynchronously
    /// and returns at once; results come back through the output and Exited handlers. Both folder
    /// checks return after a popup whose Export action fills in the input video's folder and calls
    /// this method again, so the retry repeats every check.
    /// </summary>
    public void OnExportButtonClicked()
    {
        // Check if export path is empty and default to input directory
        string exportPath = exportPathInput.text;
        if (string.IsNullOrEmpty(exportPath))
        {
            string inputPath = GetInputPath();
            // Example: input C:\videos\clip.mov gives C:\videos as the fallback folder.
            string inputDirectory = Path.GetDirectoryName(inputPath);
            
            PopupManager.Instance.Show(PopupConfig.ExportPathDefaulted(
                "No export folder selected",
                $"By default, the video will export to the same location as the selected input video.",
                () =>
                {
                    exportPathInput.text = inputDirectory;
                    OnExportButtonClicked(); // Retry after setting default
                }
            ));
            return;
        }
        
        // Check if export path exists
        if (!Directory.Exists(exportPath))
        {
            string inputPath = GetInputPath();
            string inputDirectory = Path.GetDirectoryName(inputPath);
            // Unlike the empty case, the field is set to the fallback before the popup appears,
            // and the Export action sets it again before retrying.
            exportPathInput.text = inputDirectory;
            PopupManager.Instance.Show(PopupConfig.ExportPathDefaulted(
                "Invalid export folder selected",
                $"By default, the video will export to the same location as the selected input video.",
                () =>
                {
                    exportPathInput.text = inputDirectory;
                    OnExportButtonClicked(); 
                }
            ));
            return;
        }
        
        UnityEngine.Debug.Log("Exporting to: " + exportPath);

        string processPath = HldEncoderPath;

        if (!File.Exists(processPath))
        {
            UnityEngine.Debug.LogError($"HLD Encoder executable not found at: {processPath}");
            PopupManager.Instance.Show(PopupConfig.EncoderNotFound());
            return;
        }

        // Kill any existing process before starting a new one
        KillCurrentProcess();
        
        // Only one export is tracked at a time: any earlier run was killed just above, and this
        // Process replaces it in currentProcess.
        currentProcess = new Process();
        currentProcess.StartInfo.FileName = processPath;
        // Example: --input "C:\v\clip.mov" --model "<name>" --output "D:\out"; the output argument
        // is a folder, not a file name.
        currentProcess.StartInfo.Arguments = $"--input {QuoteArgument(GetInputPath())} --model {QuoteArgument(GetHldModel())} --output {QuoteArgument(GetExportPath())}";
        // Shell execution must be off for the stream redirection below to be allowed.
        currentProcess.StartInfo.UseShellExecute = false;
        currentProcess.StartInfo.CreateNoWindow = true;

        UnityEngine.Debug.Log($"Running {currentProcess.StartInfo.FileName} {currentProcess.StartInfo.Arguments}");

        currentProcess.StartInfo.RedirectStandardOutput = true;
        currentProcess.StartInfo.RedirectStandardError = true;
        currentProcess.StartInfo.StandardOutputEncoding = Encoding.UTF8;
        currentProcess.StartInfo.StandardErrorEncoding = Encoding.UTF8;

        // Both streams feed ParseProgressLine, so progress lines are recognised on either one;
        // these handlers run on reader threads, not the main thread.
        currentProcess.OutputDataReceived += (sender, e) =>
        {
            if (!string.IsNullOrEmpty(e.Data))
            {
                ParseProgressLine(e.Data);
                UnityEngine.Debug.Log($"[HLDEncoder STDOUT] {e.Data}");
            }
        };

        currentProcess.ErrorDataReceived += (sender, e) =>
        {
            if (!string.IsNullOrEmpty(e.Data))
            {
                ParseProgressLine(e.Data);
                UnityEngine.Debug.Log($"[HLDEncoder STDERR] {e.Data}");
                // Only stderr is kept for the failure report.
                lastErrorOutput.AppendLine(e.Data);
            }
        };

        var filename = Path.GetFileNameWithoutExtension(GetInputPath());
        // Example: input C:\v\clip.mov with export folder D:\out gives D:\out\clip_encoded.mp4.
        // The name is built here for the popup and is not passed to the encoder.
        lastExportedFilePath = Path.Combine(GetExportPath(), filename + "_encoded.mp4");

        // Without this the Exited event never fires.
        currentProcess.EnableRaisingEvents = true;
        // Runs on a thread-pool thread, so popups go through ShowThreadSafe, and progress and the
        // export button through the lock.
        currentProcess.Exited += (sender, e) =>
        {
            var process = (Process)sender;
            // KillCurrentProcess has already disposed and dropped a killed run's process.
            if (process != currentProcess)
            {
                return;
            }
            // Waits for the output readers to finish, so lastErrorOutput is complete.
            process.WaitForExit();
            var exitCode = process.ExitCode;
            var elapsedTime = DateTime.Now - processingStartTime;
            
            // On success the bar is set to 100% and stays visible until the popup's buttons call
            // DismissExportResults; on failure the group is hidden through the flag instead.
            if (exitCode == 0)
            {
                UnityEngine.Debug.Log("[HLDEncoder] Export completed successfully!");
                lock (progressLock)
                {
                    pendingProgress = 1.0f;
                    hasProgressUpdate = true;
                }
                AnalyticsManager.Instance?.TrackReencodeCompleted(currentInputPath, (float)elapsedTime.TotalSeconds, currentHldModel);
                PopupManager.Instance.ShowThreadSafe(PopupConfig.ExportSuccess(
                    lastExportedFilePath,
                    OpenExportLocation,
                    DismissExportResults
                ));
            }
            else
            {
                UnityEngine.Debug.LogError($"[HLDEncoder] Export failed with exit code: {exitCode}");
                AnalyticsManager.Instance?.TrackReencodeFailed(currentInputPath, lastErrorOutput.ToString(), exitCode);
                PopupManager.Instance.ShowThreadSafe(PopupConfig.ExportFailed(
                    $"Process exited with code {exitCode}",
                    OpenLogFolder,
                    DismissExportResults
                ));
                lock (progressLock)
                {
                    shouldHideProgressGroup = true;
                }
            }
            // The button is re-enabled after both outcomes through the flag, since UI objects are
            // not touched from this thread.
            isProcessing = false;
            lock (progressLock)
            {
                shouldEnableExportButton = true;
            }
            // The handler disposes its own process and clears the field, leaving nothing for
            // KillCurrentProcess.
            process.Dispose();
            currentProcess = null;
        };
        
        // The snapshots, the cleared error buffer and the start time are set before Start, because
        // handlers may fire as soon as the process runs.
        currentInputPath = GetInputPath();
        currentHldModel = GetHldModel();
        lastErrorOutput.Clear();
        processingStartTime = DateTime.Now;
        currentProcess.Start();
        
        // Disabled while the run is in progress; the Exited handler sets the flag that re-enables
        // it.
        exportButton.interactable = false;
        
        // Async reading can only begin after Start; from here on the data handlers fire on
        // background threads.
        currentProcess.BeginOutputReadLine();
        currentProcess.BeginErrorReadLine();
        
        UnityEngine.Debug.Log("[HLDEncoder] Export process started...");
        isProcessing = true;

        exportProgressSlider.value = 0;
        exportProgressGroup.SetActive(true);

        AnalyticsManager.Instance?.TrackReencodeStarted(currentInputPath, currentHldModel);
    }

    /// <summary>
    /// Resets the bar and text to zero and hides the group; passed as onClose to both result
    /// popups.
    /// </summary>
    void DismissExportResults()
    {
        exportProgressSlider.value = 0;
        exportProgressPercentText.text = $"0%";
        exportProgressGroup.SetActive(false);
    }

    /// <summary>
    /// Called on reader threads for every nonempty line of either stream. "Total time" lines are
    /// only logged, while progress lines update pendingProgress under the lock for Update to show.
    /// </summary>
    private void ParseProgressLine(string line)
    {
        // Parse progress from encoder output
        // Example lines:
        // "Total time: 18.5393s // Total frames: 384"
        // "## PROGRESS ##,79583669,Fps,463"
        
        // Check for batch completion
        if (line.Contains("Total time:"))
        {
            // Captures the number before the trailing s, for example 18.5393 from the sample line.
            var match = System.Text.RegularExpressions.Regex.Match(line, @"Total time:\s*([\d.]+)s");
            if (match.Success)
            {
                UnityEngine.Debug.Log($"[HLDEncoder Progress] Batch completed - {match.Groups[1].Value}s");
            }
        }
        
        // Check for progress updates
        if (line.StartsWith("## PROGRESS ##"))
        {
            var parts = line.Split(',');
            // A line needs at least five comma-separated fields; field 3 is the current frame and
            // field 4 the total. Example: "## PROGRESS ##,x,y,120,480" gives 120/480 = 0.25. Lines
            // with fewer fields, non-integer fields or a zero total are ignored.
            if (parts.Length >= 5)
            {
                if (int.TryParse(parts[3], out int currentFrame) && 
                    int.TryParse(parts[4], out int totalFrames) &&
                    totalFrames > 0)
                {
                    // The cast comes before the division; integer division would give 0 until the
                    // last frame.
                    float progress = (float)currentFrame / totalFrames;
                    
                    lock (progressLock)
                    {
                        pendingProgress = progress;
                        hasProgressUpdate = true;
                    }
                    
                    UnityEngine.Debug.Log($"[HLDEncoder Progress] {progress * 100:F1}% ({currentFrame}/{totalFrames} frames)");
                }
            }
        }
    }
    
    /// <summary>
    /// Runs the encoder's --is-hld-ready check synchronously and blocks the calling thread until it
    /// exits. Returns null when the encoder or the input file is missing, on any exception, or when
    /// no report can be parsed; the exit code is only logged and does not decide the result.
    /// </summary>
    public ValidationReport ValidateInputVideo(string inputPath, string modelName)
    {
        string processPath = HldEncoderPath;

        if (!File.Exists(processPath))
        {
            UnityEngine.Debug.LogError($"[ValidateInputVideo] HLD Encoder executable not found at: {processPath}");
            return null;
        }

        if (!File.Exists(inputPath))
        {
            UnityEngine.Debug.LogError($"[ValidateInputVideo] Input file not found: {inputPath}");
            return null;
        }

        try
        {
            // The using block disposes the process on every return path, including the one that
            // returns the parsed report.
            using (Process process = new Process())
            {
                process.StartInfo.FileName = processPath;
                process.StartInfo.Arguments = $"--is-hld-ready --input {QuoteArgument(inputPath)} --model {QuoteArgument(modelName)}";
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;

                // Need to redirect output to capture the validation report
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.StandardOutputEncoding = Encoding.UTF8;
                process.StartInfo.StandardErrorEncoding = Encoding.UTF8;

                UnityEngine.Debug.Log($"[ValidateInputVideo] Running: {process.StartInfo.FileName} {process.StartInfo.Arguments}");

                // Capture output for validation report
                StringBuilder output = new StringBuilder();
                StringBuilder errorOutput = new StringBuilder();

                process.OutputDataReceived += (sender, e) =>
                {
                    if (!string.IsNullOrEmpty(e.Data))
                    {
                        output.AppendLine(e.Data);
                        UnityEngine.Debug.Log($"[ValidateInputVideo STDOUT] {e.Data}");
                    }
                };

                process.ErrorDataReceived += (sender, e) =>
                {
                    if (!string.IsNullOrEmpty(e.Data))
                    {
                        errorOutput.AppendLine(e.Data);
                        UnityEngine.Debug.Log($"[ValidateInputVideo STDERR] {e.Data}");
                    }
                };

                process.Start();
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();

                // Wait for completion
                process.WaitForExit();

                // Combine outputs to search for validation report
                string combinedOutput = output.ToString() + errorOutput.ToString();

                // The parameterless WaitForExit also waits for the async readers, so both buffers
                // are complete here. Stdout comes first in the combined text, so a report printed
                // on stdout is found before any brace on stderr.
                UnityEngine.Debug.Log($"[ValidateInputVideo] Process exited with code: {process.ExitCode}");

                // Parse the validation report from output
                return ParseValidationReportFromOutput(combinedOutput);
            }
        }
        catch (Exception ex)
        {
            UnityEngine.Debug.LogError($"[ValidateInputVideo] Exception occurred: {ex.Message}\n{ex.StackTrace}");
            return null;
        }
    }

    /// <summary>
    /// Takes the first top-level JSON object in the text by counting braces from the first '{' and
    /// deserializes it with JsonUtility; returns null on empty text, no '{', unbalanced braces, a
    /// null result or a parse exception.
    /// </summary>
    private ValidationReport ParseValidationReportFromOutput(string output)
    {
        if (string.IsNullOrEmpty(output))
        {
            UnityEngine.Debug.LogWarning("[ParseValidationReport] Output is empty");
            return null;
        }

        try
        {
            // Find the JSON object in the output
            int jsonStart = output.IndexOf("{");
            if (jsonStart == -1)
            {
                UnityEngine.Debug.LogWarning("[ParseValidationReport] No JSON object found in output");
                return null;
            }

            // Find the matching closing brace
            int braceCount = 0;
            int jsonEnd = -1;
            // Example: in "log {a {b} c} tail" the count goes 1, 2, 1, 0, and the extracted text
            // is "{a {b} c}".
            for (int i = jsonStart; i < output.Length; i++)
            {
                if (output[i] == '{')
                    braceCount++;
                else if (output[i] == '}')
                {
                    braceCount--;
                    if (braceCount == 0)
                    {
                        // The end index is exclusive, so the Substring length below is jsonEnd -
                        // jsonStart.
                        jsonEnd = i + 1;
                        break;
                    }
                }
            }

            if (jsonEnd == -1)
            {
                UnityEngine.Debug.LogWarning("[ParseValidationReport] Could not find end of JSON object");
                return null;
            }

            string jsonString = output.Substring(jsonStart, jsonEnd - jsonStart);
            UnityEngine.Debug.Log($"[ParseValidationReport] Extracted JSON:\n{jsonString}");

            // Parse using JsonUtility
            ValidationReport report = JsonUtility.FromJson<ValidationReport>(jsonString);

            if (report != null)
            {
                UnityEngine.Debug.Log($"[ParseValidationReport] Successfully parsed validation report: {report.compliant}/{report.total_files} files compliant");
                return report;
            }
            else
            {
                UnityEngine.Debug.LogWarning("[ParseValidationReport] JsonUtility returned null");
                return null;
            }
        }
        catch (Exception ex)
        {
            UnityEngine.Debug.LogWarning($"[ParseValidationReport] Failed to parse JSON: {ex.Message}");
            return null;
        }
    }
}
