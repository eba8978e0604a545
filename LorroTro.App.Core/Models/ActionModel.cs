/*
 * Bindable item that pairs a title and button text with a callback, which a view runs through a
 * command.
 */
using System;
using MvvmCross.Commands;
using LorroTro.App.Core.Base;

namespace LorroTro.App.Core.Models
{
	public class ActionModel : BaseModel
	{
		public ActionModel(string title, string actionText, Action action)
		{
			Title = title;
			ActionText = actionText;
			Action = action;
		}

		private Action _action;
		public Action Action
		{
			get
			{
				return _action;
			}
			set
			{
				_action = value;
				// Notifies the command property rather than Action, because views bind to the
				// command and must fetch a new wrapper.
				OnPropertyChanged(nameof(ActionButtonClickCommand));
			}
		}

		public IMvxCommand ActionButtonClickCommand
		{
			get
			{
				// Each read builds a new MvxCommand around the current Action, so a reassigned
				// Action takes effect once the notification above is raised.
				return new MvxCommand(Action);
			}
		}

		private string _actionText = string.Empty;
		public string ActionText
		{
			get
			{
				return _actionText;
			}
			set
			{
				value = value ?? string.Empty;
					
				if (_actionText.Equals(value))
					return;

				_actionText = value;
				OnPropertyChanged(nameof(ActionText));
			}
		}

		private string _title = string.Empty;
		public string Title
		{
			get
			{
				return _title;
			}
			set
			{
				value = value ?? string.Empty;
					
				if (_title.Equals(value))
					return;

				_title = value;
				OnPropertyChanged(nameof(Title));
			}
		}
	}
}
