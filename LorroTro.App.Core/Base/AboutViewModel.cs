/*
 * Backs an about screen with a name, an image, an optional background and a list of AboutItemModel
 * rows for views to bind to, each setter raising a change notification. The two commands are only
 * created in Prepare, so they stay null until it runs. Tapping a row copies its Value to the
 * clipboard and shows a toast. Tapping the image does nothing unless a subclass overrides
 * OnImageClick.
 */
using System;

using MvvmCross.Commands;
using MvvmCross.ViewModels;

using LorroTro.App.Core.Models;
using LorroTro.App.Core.Properties;
using LorroTro.App.Core.Schema;

namespace LorroTro.App.Core.Base
{
	public class AboutViewModel : BaseViewModel
	{
		// Private Declarations
		private Background _background;
		private byte[] _image;
		private string _name = string.Empty;
		private bool _useBackground;

		
		// Public Properties
		public Background Background
		{
			get { return _background; }
			set
			{
				if(_background == value)
					return;
				
				_background = value;
				
				RaisePropertyChanged(() => Background);
			}
		}

		public virtual IMvxCommand ImageClickCommand { get; private set; }

		public byte[] Image
		{
			get { return _image; }
			set
			{
				// Unlike the other setters, this one has no equality check, so even assigning the
				// same array raises a notification.
				_image = value;
				RaisePropertyChanged(() => Image);
			}
		}

		public IMvxCommand ItemClickCommand { get; private set; }

		public string Name
		{
			get { return _name; }
			set
			{
				// Null is stored as an empty string, so _name is never null and the Equals call
				// below cannot throw.
				value = value ?? string.Empty;
				
				if(_name.Equals(value))
					return;
				
				_name = value;
				RaisePropertyChanged(() => Name);
			}
		}
		
		public MvxObservableCollection<AboutItemModel> Data { get; } = new MvxObservableCollection<AboutItemModel>();
		
		public bool UseBackground
		{
			get { return _useBackground; }
			set
			{
				if(_useBackground == value)
					return;
				
				_useBackground = value;
				
				RaisePropertyChanged(() => UseBackground);
			}
		}
		
		
		
		// Public Methods
		public virtual void OnImageClick()
		{
		}
		
		public virtual void OnItemClick(AboutItemModel item)
		{
			// The toast shows only after the copy call returns.
			ClipboardService.CopyToClipboard(item.Value);
			MessagingService.Toast(Resources.MessageCopiedToClipboard);
		}
		
		public override void Prepare()
		{
			base.Prepare();
			
			/**
			 * INITIALIZE Commands
			 * */
			ImageClickCommand = new MvxCommand(OnImageClick);
			ItemClickCommand = new MvxCommand<AboutItemModel>(OnItemClick);
		}
	}
}
