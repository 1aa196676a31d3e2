// Starts the game as the engine would: player settings, scene 0, then frames, with the player's
// touches and button presses read as typed commands, one a line, from standard input.
using System;
using System.Globalization;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    public static void Main(string[] args)
    {
        Console.OutputEncoding = Encoding.UTF8;
        Start();
        string line;
        while ((line = Console.ReadLine()) != null && Run(line))
        {
        }
    }

    // The player settings and the device, then scene 0.
    public static void Start()
    {
        Screen.width = 1080;
        Screen.height = 1920;
        Screen.dpi = 420;
        Application.identifier = "com.studio.domino";
        Application.version = "1.0";
        Engine.SceneBuilder = Scenes.Build;
        Engine.LoadScene(0);
    }

    // Runs one command and at least one frame; false once the command is quit.
    public static bool Run(string line)
    {
        string[] words = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return true;
        }
        float[] n = new float[words.Length - 1];
        for (int i = 1; i < words.Length; i++)
        {
            float.TryParse(words[i], NumberStyles.Float, CultureInfo.InvariantCulture, out n[i - 1]);
        }
        switch (words[0])
        {
            case "press":
                Press(string.Join(" ", words, 1, words.Length - 1));
                Engine.Frame();
                break;
            case "tap":
                Touch(TouchPhase.Began, n[0], n[1]);
                Touch(TouchPhase.Ended, n[0], n[1]);
                break;
            case "drag":
                Touch(TouchPhase.Began, n[0], n[1]);
                for (int i = 1; i <= 6; i++)
                {
                    Touch(TouchPhase.Moved, n[0] + (n[2] - n[0]) * i / 6, n[1] + (n[3] - n[1]) * i / 6);
                }
                Touch(TouchPhase.Ended, n[2], n[3]);
                break;
            case "wait":
                for (float t = 0; t < n[0] || t == 0; t += Engine.FrameTime)
                {
                    Engine.Frame();
                }
                break;
            case "pause":
                Engine.Send("OnApplicationPause", true);
                Engine.Frame();
                Engine.Send("OnApplicationPause", false);
                Engine.Frame();
                break;
            case "screen":
                Console.Write(Screenshot());
                Engine.Frame();
                break;
            case "quit":
                return false;
            default:
                Console.WriteLine("unknown command: " + words[0]);
                Engine.Frame();
                break;
        }
        return true;
    }

    static void Touch(TouchPhase phase, float x, float y)
    {
        Input.touches = new UnityEngine.Touch[] { new UnityEngine.Touch { phase = phase, position = new Vector2(x, y) } };
        Engine.Frame();
        Input.touches = new UnityEngine.Touch[0];
    }

    // The shown button of that name is clicked. What it throws is printed, as Unity logs it.
    static void Press(string name)
    {
        foreach (GameObject root in Engine.Roots)
        {
            foreach (Button button in root.GetComponentsInChildren<Button>(false))
            {
                if (button.gameObject.name == name)
                {
                    try
                    {
                        button.onClick.Invoke();
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e is TargetInvocationException ? e.InnerException : e);
                    }
                    return;
                }
            }
        }
        Console.WriteLine("nothing to press: " + name);
    }

    // What the screen shows: each active Text, Image and SpriteRenderer by path in the hierarchy.
    public static string Screenshot()
    {
        StringBuilder sb = new StringBuilder();
        foreach (GameObject root in Engine.Roots)
        {
            foreach (Component c in root.GetComponentsInChildren<Component>(false))
            {
                string path = Path(c.transform);
                if (c is Text text && text.enabled)
                {
                    sb.AppendLine(path + " text \"" + text.text.Replace("\n", "\\n") + "\"");
                }
                else if (c is Image image && image.enabled)
                {
                    sb.AppendLine(path + " image " + (image.sprite == null ? "-" : image.sprite.name) + " at " + (Vector2)c.transform.position);
                }
                else if (c is SpriteRenderer sr)
                {
                    sb.AppendLine(path + " sprite " + (sr.sprite == null ? "-" : sr.sprite.name) + " at " + c.transform.position);
                }
            }
        }
        return sb.ToString();
    }

    static string Path(Transform t)
    {
        return t.parent == null ? t.gameObject.name : Path(t.parent) + "/" + t.gameObject.name;
    }
}
