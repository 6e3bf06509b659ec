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
			// The count is changed with no bounds here, so it can go to zero or below, or past the
			// number of connected players.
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
