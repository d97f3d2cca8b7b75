/*
 * Common base for the custom target bindings. It fixes the default mode to one-way and reports
 * TTargetType as the bound value type. The Preserve attribute keeps all members from being removed
 * by the linker.
 */
using MvvmCross.Binding;
using MvvmCross.Binding.Droid.Target;
using System;

namespace Home.Droid.TargetBindings
{
    [Android.Runtime.PreserveAttribute(AllMembers = true)]
    public abstract class BaseTargetBinding<TTargetViewType, TTargetType> : MvxAndroidTargetBinding where TTargetViewType : class
    {
        protected BaseTargetBinding(object target) : base(target)
        {
        }

        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        public override Type TargetType => typeof(TTargetType);
    }
}
