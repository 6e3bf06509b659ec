using UnityEngine;
using UnityEngine.UI;
using Branevia.HorizonChase.Input.Model;
using Branevia.UI.MVVM;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Input;

/// <summary>
/// Trigger or 9/0 key picker for the player count.
/// </summary>
public class TempNumPlayersSelectionViewModel : Branevia.UI.MVVM.ViewModel
{
		
	public Branevia.UI.MVVM.ViewModel.PropertyBinding<int> NumPlayers;

	void OnEnable()
	{
		NumPlayers.Value = StaticData.NumPlayers;
	}

	void Update()
	{
		if(InControl.InputManager.ActiveDevice.LeftTrigger.WasPressed || Input.GetKeyDown(KeyCode.Alpha9))
		{
			// The count is kept at one or more here; it is not tied to the
			// number of connected players.
			if (StaticData.NumPlayers > 1)
				StaticData.NumPlayers--;
			NumPlayers.Value = StaticData.NumPlayers;
		}
		else if (InControl.InputManager.ActiveDevice.RightTrigger.WasPressed || Input.GetKeyDown(KeyCode.Alpha0))
		{
			StaticData.NumPlayers++;
			NumPlayers.Value = StaticData.NumPlayers;
		}
	}
}
