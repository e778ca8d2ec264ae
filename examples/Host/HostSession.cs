using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using SollaRio;
using UnityEngine;
using UnityEngine.Hosting;

namespace Host
{
    /// <summary>
    /// The game's scene and the typed commands that drive it, a frame being 1/30 s.
    /// </summary>
    public class HostSession
    {
        public const float FrameTime = 1.0f / 30.0f;

        readonly TextWriter mOutput;

        /// <summary>
        /// Whether a gamepad is plugged in when the scene starts.
        /// </summary>
        public bool Pad;

        public HostSession(TextWriter output)
        {
            mOutput = output;
        }

        /// <summary>
        /// Builds the scene and runs its first frame, in which the game starts, as Unity does
        /// when it loads a scene.
        /// </summary>
        public void Start()
        {
            EngineLoop.Reset();
            if (Pad)
                HostInput.SetJoysticks("Gamepad");
            HostScene.Build();
            Frames(1);
        }

        /// <summary>
        /// Runs one command line; false once the session is over (quit, or the game quit).
        /// </summary>
        public bool Execute(string line)
        {
            string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return true;

            try
            {
                switch (words[0])
                {
                    case "quit":
                        return false;
                    case "frames":
                        Frames(Int(words, 1));
                        break;
                    case "tap":
                        Touch(Point(words, 1), Point(words, 1), FrameTime);
                        break;
                    case "hold":
                        Touch(Point(words, 1), Point(words, 1), Float(words, 3));
                        break;
                    case "drag":
                        Touch(Point(words, 1), Point(words, 3), Float(words, 5));
                        break;
                    case "click":
                        Click(Point(words, 1), words.Length > 3 ? words[3] : "left", words.Length > 4 ? Float(words, 4) : FrameTime);
                        break;
                    case "mouse":
                        HostInput.MoveMouse(Pixels(Point(words, 1)));
                        Frames(1);
                        break;
                    case "wheel":
                        HostInput.AddWheel(Float(words, 1));
                        Frames(1);
                        break;
                    case "key":
                        Key((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true), words.Length > 2 ? Float(words, 2) : FrameTime);
                        break;
                    case "pad":
                        PadControl(words[1], words.Length > 2 ? Float(words, 2) : FrameTime);
                        break;
                    case "press":
                        Press(words[1]);
                        break;
                    case "screen":
                        PrintScreen();
                        break;
                    default:
                        mOutput.WriteLine("unknown command: " + words[0]);
                        break;
                }
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
            {
                mOutput.WriteLine("bad command: " + line);
            }
            return !EngineLoop.QuitRequested;
        }

        public void Frames(int count)
        {
            for (int i = 0; i < count && !EngineLoop.QuitRequested; i++)
                EngineLoop.Step(FrameTime);
        }

        static int FramesFor(float seconds)
        {
            return Math.Max(1, (int)Math.Round(seconds / FrameTime));
        }

        /// <summary>
        /// A finger put down at one point, moved to the other over the given time, and lifted
        /// the frame after.
        /// </summary>
        void Touch(Vector2 from, Vector2 to, float seconds)
        {
            int count = FramesFor(seconds);
            HostInput.TouchDown(0, Pixels(from));
            Frames(1);
            for (int i = 1; i < count; i++)
            {
                if (from != to)
                    HostInput.TouchMove(0, Pixels(Vector2.Lerp(from, to, (float)i / (count - 1))));
                Frames(1);
            }
            HostInput.TouchUp(0);
            Frames(1);
        }

        void Click(Vector2 point, string buttonName, float seconds)
        {
            int button = buttonName == "right" ? 1 : buttonName == "middle" ? 2 : 0;
            HostInput.SetMousePosition(Pixels(point));
            HostInput.SetMouseButton(button, true);
            Frames(FramesFor(seconds));
            HostInput.SetMouseButton(button, false);
            Frames(1);
        }

        void Key(KeyCode key, float seconds)
        {
            HostInput.SetKey(key, true);
            Frames(FramesFor(seconds));
            HostInput.SetKey(key, false);
            Frames(1);
        }

        /// <summary>
        /// The pad's digital directions (the DPadHorizontal and DPadVertical axes) and its first
        /// two buttons, held for the given time.
        /// </summary>
        void PadControl(string control, float seconds)
        {
            if (!Pad)
            {
                mOutput.WriteLine("no pad: start the host with --pad");
                return;
            }
            if (control != "up" && control != "down" && control != "left" && control != "right")
            {
                Key(control == "b" ? KeyCode.JoystickButton1 : KeyCode.JoystickButton0, seconds);
                return;
            }
            string axis = control == "left" || control == "right" ? "DPadHorizontal" : "DPadVertical";
            HostInput.SetAxis(axis, control == "up" || control == "right" ? 1.0f : -1.0f);
            Frames(FramesFor(seconds));
            HostInput.ClearAxis(axis);
            Frames(1);
        }

        /// <summary>
        /// A click on an NGUI widget: NGUI tells the widget's object OnClick.
        /// </summary>
        void Press(string name)
        {
            GameObject widget = GameObject.Find(name);
            if (widget == null)
            {
                mOutput.WriteLine("no widget named " + name);
                return;
            }
            // A disabled NGUI button has its collider off, so no click reaches it.
            UIButton button = widget.GetComponent<UIButton>();
            if (button != null && !button.isEnabled)
            {
                mOutput.WriteLine("widget " + name + " is disabled");
                return;
            }
            widget.SendMessage("OnClick");
            Frames(1);
        }

        /// <summary>
        /// The current screen's class and the labels drawn in the last frame, each with the
        /// centre of its text in tap coordinates (0..1, origin bottom left). The shadow the game
        /// draws under each text and fully faded texts are left out. Then the NGUI widgets' texts.
        /// </summary>
        void PrintScreen()
        {
            InputSimplifier input = InputSimplifier.Instance;
            string screen = input != null && input.CurrentScreen != null ? input.CurrentScreen.GetType().Name : "none";
            mOutput.WriteLine("screen " + screen);

            IReadOnlyList<GUILabelRecord> labels = GUIRecorder.Labels;
            for (int i = 0; i < labels.Count; i++)
            {
                GUILabelRecord label = labels[i];
                bool shadow = i + 1 < labels.Count && labels[i + 1].Text == label.Text
                    && label.Color.r == 0 && label.Color.g == 0 && label.Color.b == 0;
                if (shadow || label.Color.a < 0.01f || string.IsNullOrEmpty(label.Text))
                    continue;

                float x = label.ScreenRect.center.x / Screen.width;
                float y = 1.0f - label.ScreenRect.center.y / Screen.height;
                mOutput.WriteLine(string.Format(CultureInfo.InvariantCulture, "  \"{0}\" {1:0.000} {2:0.000}", label.Text, x, y));
            }

            // The texts of the NGUI widgets shown, each with the name `press` takes: a label's own,
            // or its button's when it sits on one.
            foreach (UILabel widget in UnityEngine.Object.FindObjectsOfType(typeof(UILabel)))
            {
                Transform owner = widget.name == "Label" && widget.transform.parent != null ? widget.transform.parent : widget.transform;
                if (widget.gameObject.activeInHierarchy && !string.IsNullOrEmpty(widget.text))
                    mOutput.WriteLine("  [" + owner.name + "] \"" + widget.text + "\"");
            }
        }

        static Vector2 Pixels(Vector2 normalized)
        {
            return new Vector2(normalized.x * Screen.width, normalized.y * Screen.height);
        }

        static Vector2 Point(string[] words, int at)
        {
            return new Vector2(Float(words, at), Float(words, at + 1));
        }

        static float Float(string[] words, int at)
        {
            return float.Parse(words[at], CultureInfo.InvariantCulture);
        }

        static int Int(string[] words, int at)
        {
            return int.Parse(words[at], CultureInfo.InvariantCulture);
        }
    }
}
