/*
 * Disposable handle that removes one observer from its observable at most once, whether it is
 * disposed explicitly or by the finalizer.
 */
using System;
using System.Threading;

namespace LorroTro.DeviceSdk
{
	internal class ObserverUnsubscriber<T> : IDisposable
	{
		private IObservableUnsubscribe<T> _target;
		private IObserver<T> _observer;
		private int _disposed;

		public IObservableUnsubscribe<T> Target => _target;
		public IObserver<T> Observer => _observer;

		protected virtual void Dispose(bool disposing)
		{
			// Atomically setting the flag from 0 to 1 lets only the first caller unsubscribe, so
			// repeated or concurrent disposal, or the finalizer, does nothing further.
			if (Interlocked.CompareExchange(ref _disposed, 1, 0) == 1)
				return;
			_target.Unsubscribe(_observer);
		}

		~ObserverUnsubscriber()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public ObserverUnsubscriber(IObservableUnsubscribe<T> observable, IObserver<T> observer)
		{
			_target = observable;
			_observer = observer;
		}
	}
}
