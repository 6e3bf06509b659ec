/*
 * Computes normalized split-screen rects for one to four local players and applies them to a
 * camera or to UI anchors. GetPlayerScreenRectSize picks a full, half or quarter size, and
 * GetCameraRect places it. With two players, player 0 takes the top half. With three, player 0
 * takes the top half, and players 1 and 2 take the bottom left and bottom right quarters. With
 * four, players 0 to 3 take top left, top right, bottom left and bottom right.
 */
using System;
using UnityEngine;

public class MultiplayerRectCalculator : MonoBehaviour
{
	private static float _aspectRatio
	{
        get { return (float)Screen.width/ Screen.height; }
    }

    /// <summary>
    /// The border is zero, so both border properties return 0; the horizontal one divides it by the
    /// screen aspect ratio.
    /// </summary>
    private const float _borderSize = 0f;

    private static float _verticalBorder
    {
        get { return _borderSize; }
    }

    private static float _horizontalBorder
    {
        get { return _borderSize / _aspectRatio; }
    }

    public static EPlayerScreenRectSize GetPlayerScreenRectSize(int playerId, int numPlayers)
    {
        // A count outside 1 to 4 throws ArgumentOutOfRangeException; playerId is used as given.
        if (numPlayers < 1 || numPlayers > 4)
            throw new ArgumentOutOfRangeException("numPlayers");

        if (numPlayers == 1)
            return EPlayerScreenRectSize.Full;
        if (numPlayers == 2)
            return EPlayerScreenRectSize.Half;

        if (numPlayers == 3 && playerId == 0)
            return EPlayerScreenRectSize.Half;

        return EPlayerScreenRectSize.Quarter;
    }

	public static Rect GetCameraRect(int playerId, int numPlayers)
	{
        if (numPlayers < 1 || numPlayers > 4)
            throw new ArgumentOutOfRangeException("numPlayers");

		Rect rect = new Rect(0f, 0f, 1.0001f, 1.001f);
        
        switch (GetPlayerScreenRectSize(playerId, numPlayers))
        {
            case EPlayerScreenRectSize.Half:
                rect.height = 0.5f - _verticalBorder;
                break;
            case EPlayerScreenRectSize.Quarter:
                rect.width = 0.5f - _horizontalBorder;
                rect.height = 0.5f - _verticalBorder;
                break;
        }

        // Viewport y grows upward, so y = 0.5 places the rect in the top half.
        if(numPlayers == 2 && playerId == 0)
			rect.y = 0.5f + _verticalBorder;
		else if(numPlayers > 2)
		{
			if(playerId == 0 || (playerId == 1 && numPlayers == 4))
				rect.y = 0.5f + _verticalBorder;

			if((numPlayers == 3 && playerId == 2) || (numPlayers == 4 && (playerId == 1 || playerId == 3)))
				rect.x = 0.5f + _horizontalBorder;
		}

		return rect;
	}

    public static void SetPlayerCameraRect(Camera targetCamera, int playerId, int numPlayers)
    {
        Rect r = GetCameraRect(playerId, numPlayers);
        targetCamera.rect = r;
    }

    public static void SetPlayerUiRect(RectTransform targetTransform, int playerId, int numPlayers)
    {
        Rect r = GetCameraRect(playerId, numPlayers);
        // The rect's corners become the anchors, so the UI covers the same screen area as that
        // player's camera.
        targetTransform.anchorMin = r.min;
        targetTransform.anchorMax = r.max;
    }
}
