/*
 * Lets an observer be detached from an observable source of T.
 */
using System;

namespace LorroTro.DeviceSdk
{
    public interface IObservableUnsubscribe<T>
    {
        void Unsubscribe(IObserver<T> observer);
    }
}
