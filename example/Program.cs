using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// Starts the game at its first scene, "Loading", and plays a short session as a user would:
/// submit at the disclaimer and at the title, Time Attack on the start menu, then run in the Hub.
/// </summary>
public static class Program
{
    public static int Main()
    {
        Scenes.Install();
        SceneManager.sceneLoaded += (pScene, pMode) => Console.WriteLine("== Scene " + pScene.name);
        SceneManager.LoadScene("Loading");

        if (!Wait(() => Find("Disclaimer") != null && Find("Disclaimer").activeSelf, 20f)) return Fail("no disclaimer");
        Submit();
        if (!Wait(() => Find("Title") != null && Find("Title").activeInHierarchy, 10f)) return Fail("no title");
        Engine.Run(0.5f);
        Submit();
        // The start menu selects its first button, Time Attack, once its buttons unlock.
        if (!Wait(() => EventSystem.current.currentSelectedGameObject != null, 5f)) return Fail("no start menu");
        Console.WriteLine("Start menu: " + EventSystem.current.currentSelectedGameObject.name);
        Submit();
        if (!Wait(() => SceneManager.GetActiveScene().name == "Hub" && SonicController.LocalPlayerInstance != null, 10f)) return Fail("no Hub");

        Engine.Run(0.5f);
        GameObject vPlayer = SonicController.LocalPlayerInstance;
        vPlayer.GetComponent<PlayerInput>().actions["Accelerate"].SetValue(1f);
        Engine.Run(3f);

        SonicController vController = vPlayer.GetComponent<SonicController>();
        Console.WriteLine("Player position " + vPlayer.transform.position + ", speed " + vPlayer.GetComponent<Rigidbody>().velocity.magnitude.ToString("F1")
            + ", rings " + vController.GetRingCount() + ", timer " + vController.GetTimer().ToString("F2"));
        return 0;
    }

    private static bool Wait(Func<bool> pCondition, float pSeconds) => Engine.RunUntil(pCondition, pSeconds);

    private static GameObject Find(string pName)
    {
        foreach (Transform vTransform in UnityEngine.Object.FindObjectsOfType<Transform>())
        {
            if (vTransform.name == pName) return vTransform.gameObject;
        }
        return null;
    }

    private static void Submit()
    {
        EventSystem.current.GetComponent<InputSystemUIInputModule>().submit.action.Press();
        Engine.Step();
    }

    private static int Fail(string pWhat)
    {
        Console.WriteLine("Stopped: " + pWhat);
        return 1;
    }
}
