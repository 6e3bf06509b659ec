// The animator controllers and clips of the scenes' animated objects, as the engine would read them from the controller and clip assets (the host plays the engine's part): the states and events the game's code names, in their plainest form.
using Branevia.Animation;
using Branevia.UI.MVVM.Bindings.Animator;
using UnityEngine;
using UnityEngine.StandIn;

/// <summary>
/// Each factory equips the object it is given (the one holding the game's component that the animation drives) with its Animator,
/// its controller (states, lengths in seconds, what follows them, the game's AnimatorStateHandlerBehaviour on the states whose enter
/// or exit the component handles), the clips with their events, and the bindings that set its parameters from the view model.
/// </summary>
public static class Animators
{
    /// <summary>
    /// The RESULTS screen's object holding ResultsBoardViewModel: its OnChangeData signal sets the "change_data" trigger; the rows
    /// swap for half a second, then entering "change_data_done" makes the board sort, show and store the scores.
    /// </summary>
    public static void ResultsBoard(GameObject owner)
    {
        var controller = new AnimatorController();
        controller.AddState("show").Then("change_data", "change_data");
        controller.AddState("change_data", 0.5f).Then("change_data_done");
        controller.AddState("change_data_done").With(Handlers());
        Equip(owner, controller);
        Bind(owner, "OnChangeData", "change_data");
    }

    /// <summary>
    /// The objects holding CreditsViewModel (the CREDITS_MENU and CREDITS_ENDING screens): the credits roll for 30 seconds (the
    /// "speed" parameter fast-forwards them), then entering "end" ends them.
    /// </summary>
    public static void Credits(GameObject owner)
    {
        var controller = new AnimatorController();
        controller.AddState("credits", 30f).Then("end").speedParameter = "speed";
        controller.AddState("end").With(Handlers());
        Equip(owner, controller);
    }

    /// <summary>
    /// The TOURNAMENT screen's object holding TournamentRacesViewModel: its OnCupChangedLeft/Right signals slide the race list out
    /// and back in for a quarter of a second; the states hand their enter and exit to the view model.
    /// </summary>
    public static void TournamentRaces(GameObject owner)
    {
        var controller = new AnimatorController();
        controller.AddState("idle").Then("slide_left", "cup_changed_left").Then("slide_right", "cup_changed_right").With(Handlers());
        controller.AddState("slide_left", 0.25f).Then("idle").With(Handlers());
        controller.AddState("slide_right", 0.25f).Then("idle").With(Handlers());
        Equip(owner, controller);
        Bind(owner, "OnCupChangedLeft", "cup_changed_left");
        Bind(owner, "OnCupChangedRight", "cup_changed_right");
    }

    /// <summary>
    /// The campaign ending scene's object holding CampaignEndingManager: the "play" bool starts the 12-second cutscene, whose
    /// clip calls ShowCredits at its end.
    /// </summary>
    public static void CampaignEnding(GameObject owner)
    {
        var clip = Clip("ending", 12f);
        clip.AddEvent(new AnimationEvent { functionName = "ShowCredits", time = 12f });
        var controller = new AnimatorController();
        controller.AddState("wait").Then("ending", "play");
        controller.AddState("ending").motion = clip;
        Equip(owner, controller);
    }

    /// <summary>
    /// The tournament and endurance ending scene's object holding MultiRaceEndingManager: the "start" bool drives the cars onto the
    /// podium for 3 seconds (the manager's "skip" trigger cuts it short) and the cutscene rests in "End".
    /// </summary>
    public static void MultiRaceEnding(GameObject owner)
    {
        var controller = new AnimatorController();
        controller.AddState("wait").Then("present", "start");
        controller.AddState("present", 3f).Then("End").Then("End", "skip");
        controller.AddState("End");
        Equip(owner, controller);
    }

    /// <summary>
    /// Each item of the controls options holding InputBindingOptionsItemBinding or InputDeviceOptionsItemBinding: "pressed_binding"
    /// takes it to "wait_input" while it listens for the new binding, and back when listening stops.
    /// </summary>
    public static void InputBindingItem(GameObject owner)
    {
        var controller = new AnimatorController();
        controller.AddState("normal").Then("wait_input", "pressed_binding");
        controller.AddState("wait_input").Then("normal", "pressed_binding");
        Equip(owner, controller);
    }

    /// <summary>
    /// Each player's HUD holding PlayerHudViewModel: the "pause_menu" bool shows its pause menu (the child of that name, which opens
    /// on its first button each time it shows) until the bool is cleared.
    /// </summary>
    public static void PlayerHud(GameObject owner)
    {
        var controller = new AnimatorController();
        controller.AddState("race").Then("pause_menu", "pause_menu").motion = Shows("pause_menu", false);
        controller.AddState("pause_menu").Then("race", "!pause_menu").motion = Shows("pause_menu", true);
        Equip(owner, controller);
    }

    static StateMachineBehaviour Handlers() => ScriptableObject.CreateInstance<AnimatorStateHandlerBehaviour>();

    static void Equip(GameObject owner, RuntimeAnimatorController controller)
    {
        (owner.GetComponent<Animator>() ?? owner.AddComponent<Animator>()).runtimeAnimatorController = controller;
    }

    /// <summary>A clip lasting the given seconds (the length its curves give).</summary>
    static AnimationClip Clip(string name, float length)
    {
        var clip = new AnimationClip { name = name };
        clip.SetCurve("", typeof(Transform), "localPosition.x", AnimationCurve.Linear(0f, 0f, length, 0f));
        return clip;
    }

    /// <summary>A clip showing or hiding the object at the path under the animated one.</summary>
    static AnimationClip Shows(string path, bool active)
    {
        var clip = new AnimationClip { name = (active ? "show_" : "hide_") + path };
        clip.SetCurve(path, typeof(GameObject), "m_IsActive", new AnimationCurve(new Keyframe(0f, active ? 1f : 0f)));
        return clip;
    }

    /// <summary>The view model's signal sets the trigger (its serialized fields set before it wakes, as a scene load does).</summary>
    static void Bind(GameObject owner, string signal, string trigger)
    {
        bool active = owner.activeSelf;
        owner.SetActive(false);
        JsonUtility.FromJsonOverwrite("{\"_bindingProperty\":\"" + signal + "\",\"_parameterName\":\"" + trigger + "\"}", owner.AddComponent<AnimatorParameterBinding>());
        owner.SetActive(active);
    }
}
