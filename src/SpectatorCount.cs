/*
 * Mirrors the lobby's connected count into the attached text, hiding itself when offline or when
 * nobody is connected.
 */
using TMPro;
using UnityEngine;

public class SpectatorCount : MonoBehaviour
{
	TextMeshProUGUI CountText;

	int Count = 0;

	void Start()
	{
		if (!CHNetManager.Instance.IsOnline || OnlineLobbyMenu.Instance.ConnectedCount == 0)
		{
			gameObject.SetActive(false);
			return;
		}

		CountText = GetComponent<TextMeshProUGUI>();
	}

	void FixedUpdate()
	{
		// Skipping unchanged counts avoids rebuilding the text every physics step.
		if (OnlineLobbyMenu.Instance.ConnectedCount == Count)
			return;

		Count = OnlineLobbyMenu.Instance.ConnectedCount;
		CountText.text = Count.ToString();
	}
}
