// Stand-in for UniRx's UI extensions: Button clicks and Toggle changes as observables. A Toggle's
// observable sends the current isOn on subscribing, then each change.
using System;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UniRx
{
    public static class UnityUIComponentExtensions
    {
        public static IObservable<Unit> OnClickAsObservable(this Button button) => new AnonymousObservable<Unit>(o =>
        {
            UnityAction call = () => o.OnNext(Unit.Default);
            button.onClick.AddListener(call);
            return Disposable.Create(() => button.onClick.RemoveListener(call));
        });

        public static IObservable<bool> OnValueChangedAsObservable(this Toggle toggle) => new AnonymousObservable<bool>(o =>
        {
            o.OnNext(toggle.isOn);
            UnityAction<bool> call = o.OnNext;
            toggle.onValueChanged.AddListener(call);
            return Disposable.Create(() => toggle.onValueChanged.RemoveListener(call));
        });
    }
}
