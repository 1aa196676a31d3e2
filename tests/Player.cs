/*
 * Lets tests read and operate the game's screen as a user would. Every query walks the objects
 * under Engine.Roots and picks components by the name of their parent object. Input goes to
 * Program.Run as tap or drag commands at a component's world position. A hand tile counts as
 * playable when its Image's red channel is exactly 1.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

// Plays as a person would, from what the screen shows: the hand's white tiles can be played, and a
// boneyard tile is tapped to draw.
public static class Player
{
    static IEnumerable<T> All<T>()
    {
        // Passing false skips inactive objects, so only what is on screen is found; Count passes
        // true instead.
        return Engine.Roots.SelectMany(r => r.GetComponentsInChildren<T>(false));
    }

    public static GameManager Game
    {
        get { return All<GameManager>().FirstOrDefault(); }
    }

    public static bool Shown(string name)
    {
        return All<Transform>().Any(t => t.gameObject.name == name);
    }

    public static List<DominoManagerUI> Hand(bool playable = false)
    {
        // Greyed-out tiles have a red channel below 1, so the playable filter drops them; with
        // playable false every shown hand tile is returned.
        return All<DominoManagerUI>().Where(d => d.transform.parent.gameObject.name == "MainPlayerHand"
            && (!playable || d.GetComponent<Image>().color.r == 1)).ToList();
    }

    // Tiles under the named parent, shown or not.
    public static int Count(string parent)
    {
        return Engine.Roots.SelectMany(r => r.GetComponentsInChildren<Image>(true)).Count(d => d.transform.parent != null && d.transform.parent.gameObject.name == parent);
    }

    public static int BoardTiles()
    {
        return All<DominoManager>().Count();
    }

    public static Transform Find(string path)
    {
        // Matches either "Parent/Name" or the bare name, so a root object can only be found by its
        // name. First throws if nothing matches.
        return All<Transform>().First(t => (t.parent == null ? "" : t.parent.gameObject.name + "/") + t.gameObject.name == path || t.gameObject.name == path);
    }

    public static List<DominoManagerUI> Boneyard()
    {
        return All<DominoManagerUI>().Where(d => d.transform.parent.gameObject.name == "Boneyard").ToList();
    }

    static string At(Component c)
    {
        Vector3 p = c.transform.position;
        // The invariant culture keeps a dot as the decimal separator even after a test switches to
        // a culture such as fr-FR, so the command still parses.
        return p.x.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + p.y.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    public static void Tap(Component c)
    {
        // Only x and y are sent; the position's z is dropped.
        Program.Run("tap " + At(c));
    }

    public static void Drag(Component c, float x, float y)
    {
        Program.Run("drag " + At(c) + " " + x.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + y.ToString(System.Globalization.CultureInfo.InvariantCulture));
    }
}
