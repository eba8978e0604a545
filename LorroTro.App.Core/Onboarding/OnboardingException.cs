using System;

namespace LorroTro.App.Core.Onboarding
{
	/// <summary>
	/// A setup failure whose message is shown to the user as it is.
	/// </summary>
	public class OnboardingException : Exception
	{
		public OnboardingException(string message) : base(message)
		{
		}
	}
}
