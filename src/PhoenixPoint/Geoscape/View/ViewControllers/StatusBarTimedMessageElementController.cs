/*
 * Status bar entry with a progress value. Init copies a StatusBarTimedMessage. Each UpdateTimer
 * call recomputes the elapsed fraction, marks the entry expired at 1 and refreshes the text from
 * the message's callback. A click raises Clicked with the actor, if one is set.
 */
using System;
using Base.Core;
using Base.UI;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Geoscape.Entities;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers
{
	public class StatusBarTimedMessageElementController : MonoBehaviour
    {
		[LinkableUIAsset]
		public Text MessageTextLabel;

		public float TimerValue;

		public GeoActor ChaseActor;

		private TimeUnit _startAt;
		private TimeUnit _endAt;
		private TimeUnit _totalTime;
		
		private Func<string> _updateMessageHandler;

		public Action<GeoActor> Clicked;

		public PhoenixGeneralButton MessageButton;

		public bool Expired { get; private set; }

		public void Start()
		{
			if(MessageButton != null)
			{
				MessageButton.PointerClicked += OnClicked;
			}
		}

		private void OnClicked()
		{
			if (ChaseActor == null) return;

			Clicked?.Invoke(ChaseActor);
		}
		public void Init(StatusBarTimedMessage message)
		{
			ChaseActor = message.ChaseActor;
			_startAt = message.TimeStart;
			_endAt = message.TimeEnd;
			_totalTime = _endAt - _startAt;
			Expired = false;
			_updateMessageHandler = message.UpdateMessageHandler;
			MessageTextLabel.text = _updateMessageHandler?.Invoke() ?? string.Empty;
		}

		public void UpdateTimer(Timing timing)
		{
			// This is elapsed time, now minus the start. Start 0 h, end 10 h and now 4 h give 0.4;
			// now 12 h gives 1.2, which is clamped to 1 and flagged expired.
			TimeUnit timeLeft = timing.Now - _startAt;

			TimerValue = (float)(timeLeft.TimeSpan.TotalHours / _totalTime.TimeSpan.TotalHours);
			if (TimerValue >= 1.0f)
			{
				Expired = true;
				TimerValue = 1.0f;
			}

			if(_updateMessageHandler != null)
			{
				MessageTextLabel.text = _updateMessageHandler?.Invoke();
			}
		}
	}
}
