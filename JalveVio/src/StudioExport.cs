/*
 * Builds generated C/C++ source text for playing animations on serial controllers: one header
 * shared by all, and one cpp per controller that holds commands only for that controller's
 * selected effectors. Templates are text assets loaded from Resources and filled with
 * string.Format. Each selected clip yields a main stream of its curves ordered by start time and a
 * loop stream that jogs from the clip's end pose back to its start pose. A setup stream registers
 * the effectors that the starting clip drives at time 0. Header and cpp both take stream names
 * from GetUniqueAnimationNames by clip index, so their declarations line up.
 */
using BotTangoSerial;
using System;
using System.Collections.Generic;
using System.Globalization;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using UnityEngine;

public static class StudioExport
{
    private const string GENERATED_H_BASEFILE = "GeneratedCommandStreams_h";
    private const string GENERATED_H_STREAMDECLARATION = "GeneratedCommandStreams_h_streamdeclaration";
    private const string SETUP_DECLERATION = "setupStream";

    private const string GENERATED_CPP_BASEFILE = "GeneratedCommandStreams_cpp";
    private const string GENERATED_CPP_KEY = "GeneratedCommandStreams_cpp_key";
    private const string GENERATED_CPP_STREAM_DECLARATION = "GeneratedCommandStreams_cpp_streamdeclaration";
    private const string GENERATED_CPP_SETUP_STREAM_DECLARATION = "GeneratedCommandStreams_cpp_setupstreamdeclaration";
    private const string GENERATED_CPP_COMMANDSTRING = "GeneratedCommandStreams_cpp_commandstring";
    private const string GENERATED_CPP_SWITCHLOOKUP = "GeneratedCommandStreams_cpp_switchlookup";

    private const string SETUP_COMMAND_STREAM = "SETUP_CHAR_STREAM";
    private const string COMMAND_STREAM_SUFFIX = "_CHAR_STREAM";

    /// <summary>
    /// Maps each controller to the distinct effectors that the clips' valid tracks drive. Effectors
    /// that have no controller are dropped.
    /// </summary>
    public static Dictionary<SerialController, List<IHardwareEffector>> GetDriversAndEffectorsForAnimations(List<BotAnimationClip> animationClips)
    {
        Dictionary<SerialController, List<IHardwareEffector>> controllerToEffectorsWithConnectedEffectors = new Dictionary<SerialController, List<IHardwareEffector>>();
        foreach (BotAnimationClip animationClip in animationClips)
        {
            foreach (BotAnimationTrack track in animationClip.GetValidTracks())
            {
                foreach (IHardwareEffector effector in track.GetAnimatableDriver().GetHardwareEffectors(true))
                {
                    SerialController controller = SerialCommsManager.Instance.GetControllerForHardwareEffector(effector);
                    if (controller != null)
                    {
                        if (!controllerToEffectorsWithConnectedEffectors.ContainsKey(controller))
                        {
                            controllerToEffectorsWithConnectedEffectors.Add(controller, new List<IHardwareEffector>());
                        }
                        if (!controllerToEffectorsWithConnectedEffectors[controller].Contains(effector))
                        {
                            controllerToEffectorsWithConnectedEffectors[controller].Add(effector);
                        }
                    }
                }
            }
        }
        return controllerToEffectorsWithConnectedEffectors;
    }

    public static ExportResult Build(StudioExportConfig exportConfig)
    {
        // The header does not depend on controllers, so it is built once for the whole export.
        string hResult = GenerateHFile(exportConfig);

        List<CppResult> cppResult = new List<CppResult>();

        //first, split the effectors by controller
        Dictionary<SerialController, List<IHardwareEffector>> controllerToEffectorsWithSelectedEffectors = new Dictionary<SerialController, List<IHardwareEffector>>();
        // Selected effectors without a controller are skipped and duplicates are collapsed, so a
        // controller appears only if at least one selected effector maps to it.
        foreach (IHardwareEffector effector in exportConfig.selectedEffectors)
        {
            SerialController controller = SerialCommsManager.Instance.GetControllerForHardwareEffector(effector);
            if (controller != null)
            {
                if (!controllerToEffectorsWithSelectedEffectors.ContainsKey(controller))
                {
                    controllerToEffectorsWithSelectedEffectors.Add(controller, new List<IHardwareEffector>());
                }
                if (!controllerToEffectorsWithSelectedEffectors[controller].Contains(effector))
                {
                    controllerToEffectorsWithSelectedEffectors[controller].Add(effector);
                }
            }
        }

        //then generate the cpp files per controller
        foreach (SerialController controller in controllerToEffectorsWithSelectedEffectors.Keys)
        {
            // The cpp results follow the dictionary's key enumeration order.
            cppResult.Add(GenerateCPPFile(
                exportConfig,
                controllerToEffectorsWithSelectedEffectors[controller],
                controller
                ));
        }
        return new ExportResult(hResult, cppResult);
    }

    /// <summary>
    /// Returns one name per selected clip, in the same order, and is deterministic, so separate
    /// calls from the header and cpp generators agree on each index.
    /// </summary>
    private static List<string> GetUniqueAnimationNames(StudioExportConfig exportConfig)
    {
        List<string> uniqueNames = new List<string>();
        foreach (BotAnimationClip animationClip in exportConfig.selectedClips)
        {
            string animationName = "stream_" + animationClip.name;
            // Keeps only letters, digits, '-' and '_'. This also removes braces, so the name is
            // safe inside the format pattern below. For example, "Wave Hello!" becomes
            // "stream_WaveHello".
            animationName = new string(Array.FindAll<char>(animationName.ToCharArray(), (c => (char.IsLetterOrDigit(c) || c == '-' || c == '_'))));
            if (uniqueNames.Contains(animationName))
            {
                // A repeated name gets the first free numeric suffix: a second "stream_WaveHello"
                // becomes "stream_WaveHello1", a third "stream_WaveHello2".
                int nameUniquifier = 1;
                string pattern = animationName + "{0}";
                string renamedAnimation = string.Format(pattern, nameUniquifier);
                while (uniqueNames.Contains(renamedAnimation))
                {
                    nameUniquifier++;
                    renamedAnimation = string.Format(pattern, nameUniquifier);
                }
                uniqueNames.Add(renamedAnimation);
            }
            else
            {
                uniqueNames.Add(animationName);
            }
        }
        return uniqueNames;
    }

    private static string GenerateHFile(StudioExportConfig exportConfig)
    {
        List<string> uniqueNames = GetUniqueAnimationNames(exportConfig);

        TextAsset baseFile = Resources.Load(GENERATED_H_BASEFILE) as TextAsset;
        TextAsset stramDeclaration = Resources.Load(GENERATED_H_STREAMDECLARATION) as TextAsset;

        string streamDeclarations = "";
        // Declares the setup stream, then a main and a _loop stream for each clip, which makes 2n
        // + 1 declarations for n clips.
        streamDeclarations += string.Format(stramDeclaration.text, SETUP_DECLERATION);
        for (int i = 0; i < exportConfig.selectedClips.Count; i++)
        {
            streamDeclarations += "\n";
            streamDeclarations += string.Format(stramDeclaration.text, uniqueNames[i]);
            streamDeclarations += "\n";
            streamDeclarations += string.Format(stramDeclaration.text, uniqueNames[i] + "_loop");
        }
        // The base template's {0} receives all the declarations.
        string hFileText = string.Format(baseFile.text, streamDeclarations);
        return hFileText;
    }

    private static CppResult GenerateCPPFile(StudioExportConfig exportConfig, List<IHardwareEffector> validEffectors, SerialController controller)
    {
        List<string> uniqueNames = GetUniqueAnimationNames(exportConfig);

        TextAsset baseFile = Resources.Load(GENERATED_CPP_BASEFILE) as TextAsset;
        TextAsset keyText = Resources.Load(GENERATED_CPP_KEY) as TextAsset;
        TextAsset stramDeclaration = Resources.Load(GENERATED_CPP_STREAM_DECLARATION) as TextAsset;
        TextAsset setupStreamDeclaration = Resources.Load(GENERATED_CPP_SETUP_STREAM_DECLARATION) as TextAsset;
        TextAsset commandString = Resources.Load(GENERATED_CPP_COMMANDSTRING) as TextAsset;
        TextAsset switchLookup = Resources.Load(GENERATED_CPP_SWITCHLOOKUP) as TextAsset;

        string keyTextAllText = "";
        for (int i = 0; i < exportConfig.selectedClips.Count; i++)
        {
            // One key line per clip with its index and its unsanitized name; lines are joined by
            // newlines with none after the last.
            keyTextAllText += string.Format(keyText.text, i, exportConfig.selectedClips[i].name);
            if (i < exportConfig.selectedClips.Count - 1)
            {
                keyTextAllText += "\n";
            }
        }

        // bool.ToString gives "True" or "False", lowercased here to true or false.
        string loopOnStart = exportConfig.playOnStart.ToString(CultureInfo.InvariantCulture).ToLower();
        string loopKey = exportConfig.loop.ToString(CultureInfo.InvariantCulture).ToLower();

        // A starting clip that is not among the selected clips falls back to key 0 and logs a
        // warning.
        int index = exportConfig.selectedClips.IndexOf(exportConfig.startingClip);
        if (index < 0)
        {
            Debug.LogWarning("Starting clip is not in the list of clips");
            index = 0;
        }
        string keyValue = index.ToString(CultureInfo.InvariantCulture);

        string commandStringText = "";
        string setupCommandText = GetSetupCommandString(exportConfig.startingClip, validEffectors);
        commandStringText += string.Format(commandString.text, SETUP_COMMAND_STREAM, setupCommandText);
        // streamSize adds up the characters of the setup, main and loop command texts only, not of
        // the templates. Each "\\n" separator counts as two characters.
        int streamSize = setupCommandText.Length;

        List<long> loopDurations = new List<long>();
        for (int i = 0; i < exportConfig.selectedClips.Count; i++)
        {
            commandStringText += "\n";
            string animationCommandText = GetAnimationCommandString(exportConfig.selectedClips[i], validEffectors);
            // Stream names are the unique name plus _CHAR_STREAM in upper case, with _LOOP
            // appended for the loop stream.
            commandStringText += string.Format(commandString.text, (uniqueNames[i] + COMMAND_STREAM_SUFFIX).ToUpperInvariant(), animationCommandText);
            streamSize += animationCommandText.Length;

            commandStringText += "\n";
            // Item1 is the loop command text and Item2 is its length in milliseconds.
            var waypoints = GetAnimationLoopCommandStringAndDuration(exportConfig.selectedClips[i], validEffectors);
            string loopCommandText = waypoints.Item1;
            commandStringText += string.Format(commandString.text, (uniqueNames[i] + COMMAND_STREAM_SUFFIX).ToUpperInvariant() + "_LOOP", loopCommandText);
            streamSize += loopCommandText.Length;
            loopDurations.Add(waypoints.Item2);
        }


        string streamDeclarations = "";
        // The setup stream is declared with a length of "0".
        streamDeclarations += string.Format(setupStreamDeclaration.text, SETUP_DECLERATION, SETUP_COMMAND_STREAM, "0");
        for (int i = 0; i < exportConfig.selectedClips.Count; i++)
        {
            streamDeclarations += "\n";
            string streamName = (uniqueNames[i] + COMMAND_STREAM_SUFFIX).ToUpperInvariant();
            string streamNameLoop = streamName + "_LOOP";
            // The duration comes from GetAnimationDurationInMs, in milliseconds. The loop length
            // beside it is the longest jog curve in milliseconds.
            string animationLength = GetAnimationDurationInMs(exportConfig.selectedClips[i]).ToString(CultureInfo.InvariantCulture);
            string loopLength = loopDurations[i].ToString(CultureInfo.InvariantCulture);
            // Template arguments in order: unique name, stream name, clip length in ms, loop
            // stream name, loop length in ms.
            streamDeclarations += string.Format(stramDeclaration.text, uniqueNames[i], streamName, animationLength, streamNameLoop, loopLength);
        }

        string streameSwitchLoopup = "";
        for (int i = 0; i < exportConfig.selectedClips.Count; i++)
        {
            // Each switch case maps a clip index to its unique stream name; entries are joined by
            // newlines.
            streameSwitchLoopup += string.Format(switchLookup.text, i.ToString(CultureInfo.InvariantCulture), uniqueNames[i]);
            if (i < exportConfig.selectedClips.Count - 1)
            {
                streameSwitchLoopup += "\n";
            }
        }
        // The base template's seven placeholders are filled in this order: keys, play-on-start
        // flag, loop flag, starting key, command strings, stream declarations, switch lookup.
        string cppFile = string.Format(baseFile.text, keyTextAllText, loopOnStart, loopKey, keyValue, commandStringText, streamDeclarations, streameSwitchLoopup);

        return new CppResult(cppFile, streamSize, controller, validEffectors);
    }

    /// <summary>
    /// Holds one controller's generated cpp text together with its stream character count and the
    /// effectors it covers.
    /// </summary>
    public class CppResult
    {
        public string cppFile;
        public int size;
        public SerialController controller;
        public List<IHardwareEffector> selectedEffectors;

        public CppResult(string cppFile,
            int size,
            SerialController controller,
            List<IHardwareEffector> selectedEffectors)
        {
            this.cppFile = cppFile;
            this.size = size;
            this.controller = controller;
            this.selectedEffectors = selectedEffectors;
        }
    }

    /// <summary>
    /// The shared header text plus one CppResult per controller.
    /// </summary>
    public class ExportResult
    {
        public string hFile;
        public List<CppResult> cppFiles;

        public ExportResult(string hFile,
            List<CppResult> cppFiles)
        {
            this.hFile = hFile;
            this.cppFiles = cppFiles;
        }
    }

    /// <summary>
    /// Collects a register command for each valid effector driven by the starting clip's targets at
    /// time 0, including those of sub-driver targets. Each command is followed by a backslash and
    /// an n, not a newline. An effector reached through more than one target is registered more
    /// than once.
    /// </summary>
    private static string GetSetupCommandString(BotAnimationClip startingClip, List<IHardwareEffector> validEffectors)
    {
        string commandString = "";
        foreach (IAnimatableDriverTarget animatableDriverTarget in startingClip.GetTargetsForPlaytime(0))
        {
            foreach (IHardwareEffector effector in animatableDriverTarget.GetAnimatableDriver().GetHardwareEffectors(false))
            {
                if (validEffectors.Contains(effector))
                {
                    Command registerEffectorCommand = effector.GenerateSerialHardwareConfiguration(animatableDriverTarget).GetRegisterCommand();
                    commandString += registerEffectorCommand.Raw;
                    commandString += "\\n";
                }
            }

            //including sub driver effectors
            foreach (IAnimatableDriverTarget subTarget in animatableDriverTarget.GetAnimatableDriver().GetAllSubAnimatableDriverTargetsForThisAnimatableDriverTarget(animatableDriverTarget, false))
            {
                foreach (IHardwareEffector effector in subTarget.GetAnimatableDriver().GetHardwareEffectors(false))
                {
                    if (validEffectors.Contains(effector))
                    {
                        Command registerEffectorCommand = effector.GenerateSerialHardwareConfiguration(subTarget).GetRegisterCommand();
                        commandString += registerEffectorCommand.Raw;
                        commandString += "\\n";
                    }
                }
            }
        }
        return commandString;
    }

    private static string GetAnimationCommandString(BotAnimationClip clip, List<IHardwareEffector> validEffectors)
    {
        List<IMovementCurve> allCurves = clip.GetAllCurves();
        // Orders the curves by start time, so commands in the stream are chronological.
        allCurves.Sort((c1, c2) => c1.GetStartTimeInMS().CompareTo(c2.GetStartTimeInMS()));
        return GetStringForCurves(allCurves, validEffectors);
    }

    private static Tuple<string, long> GetAnimationLoopCommandStringAndDuration(BotAnimationClip clip, List<IHardwareEffector> validEffectors)
    {
        List<IAnimatableDriverTarget> startPose = clip.GetTargetsForPlaytime(0);
        // The end time in seconds is durationInFrames / FPS; for example, 90 frames at 60 FPS
        // gives 1.5 s.
        List<IAnimatableDriverTarget> endPose = clip.GetTargetsForPlaytime((float)clip.durationInFrames / (float)clip.FPS);


        // Jogs from the end pose back to the start pose, with curve timing offset to the clip's
        // end. Targets already at their start value get no curve.
        Jogger.JogParams jp = new Jogger.JogParams(startPose);
        jp.curved = true;
        jp.startingOverrideTargets = endPose;
        jp.startTimeOffsetInSeconds = (float)clip.durationInFrames / (float)clip.FPS;
        jp.forceIfAlreadyAtTarget = false;
        List<IMovementCurve> curves = Jogger.GetJogCurves(jp);
        // The loop length is the longest jog curve; with no curves it is 0.
        long longestDuration = 0;
        foreach (IMovementCurve curve in curves)
        {
            if (curve.GetDurrationInMS() > longestDuration)
            {
                longestDuration = curve.GetDurrationInMS();
            }
        }
        return new Tuple<string, long>(GetStringForCurves(curves, validEffectors), longestDuration);
    }

    /// <summary>
    /// Writes one set-curve command per valid effector for each curve. Curves with no hardware
    /// effectors or no serial curve add nothing.
    /// </summary>
    private static string GetStringForCurves(List<IMovementCurve> curves, List<IHardwareEffector> validEffectors)
    {
        string toReturn = "";
        foreach (IMovementCurve curve in curves)
        {
            if (curve.HasHardwareEffectors())
            {
                foreach (IHardwareEffector connectedEffector in curve.GetHardwareEffectors())
                {
                    if (validEffectors.Contains(connectedEffector))
                    {
                        if (curve.GetSerialCurve() != null)
                        {
                            string effectorID = connectedEffector.GetSerialIdentifier();
                            Command curveCommand = curve.GetSerialCurve().CloneWithMSRelativeToStartTime(0).GetSetCurveCommand(null, effectorID, false);
                            toReturn += curveCommand.Raw;
                            toReturn += "\\n";
                        }
                    }
                }
            }
        }
        return toReturn;
    }

    /// <summary>
    /// The clip length in whole milliseconds. For example, 90 frames at 60 FPS is 1500 ms.
    /// </summary>
    private static long GetAnimationDurationInMs(BotAnimationClip clip)
    {
        // Rounds to the nearest millisecond; 100 frames at 30 FPS is 3333.33 ms, which gives 3333.
        return (long)Math.Round((double)((float)clip.durationInFrames / (float)clip.FPS) * 1000);
    }
}
