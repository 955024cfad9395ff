using UnityEngine;
using Xunit;

// The engine stand-in keeps one scene and one clock, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class TestBase
{
    protected TestBase()
    {
        Host.Reset();
    }

    // An inactive object gets its components and Inspector fields first; SetActive(true) then wakes
    // them, as a loaded scene would.
    protected static GameObject Inactive(string name, Vector3 position = default)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        go.transform.position = position;
        return go;
    }

    // What the game logged (Debug.Log / LogWarning print to the console) while the action ran.
    protected static string Logged(System.Action action)
    {
        System.IO.TextWriter console = System.Console.Out;
        System.IO.StringWriter log = new System.IO.StringWriter();
        System.Console.SetOut(log);
        try
        {
            action();
        }
        finally
        {
            System.Console.SetOut(console);
        }
        return log.ToString();
    }
}
