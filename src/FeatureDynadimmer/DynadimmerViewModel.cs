/*
 * A Dynadimmer view model that adds a demo light level, raising DemoPowerLevelChanged on every
 * set. A _subscribed flag makes SubscribeEvents and UnsubscribeEvents safe to call repeatedly. The
 * constructor subscribes first. Copy detaches events while the base copy runs, sends one change
 * notification, then reattaches.
 */
using System;
using FeatureGenerics.ViewModel;
using Utility;

namespace FeatureDynadimmer
{
    public sealed class DynadimmerViewModel : DynadimmerViewModelData
    {
        #region Fields

        /// <summary>
        /// True while the base event subscriptions are active, so they are never attached twice or
        /// removed when absent.
        /// </summary>
        private bool _subscribed;
        private int _demoLightLevel;

        #endregion

        #region Events

        public event EventHandler<DemoEventArgs> DemoPowerLevelChanged;

        #endregion

        #region Construction & Destruction

        public DynadimmerViewModel(string featureId, string readableName, int featureVersion = 1, int? featureIdExtension = null)
            : base(featureId, readableName, featureVersion, featureIdExtension)
        {
            SubscribeEvents();
        }

        #endregion

        #region Properties

        public int DemoLightLevel
        {
            get { return _demoLightLevel; }
            // The event fires on every assignment, even when the value does not change.
            set
            {
                _demoLightLevel = value;
                NotifyDemoLightLevelChanged();
            }
        }

        #endregion

        #region Public Methods

        public override void Copy(FeatureGenerics.ViewModel.FeatureViewModel model)
        {
            UnsubscribeEvents();

            // Events are off during the base copy. The single InvokeViewModelChanged call with
            // noTimeout then reports the whole copy.
            base.Copy(model);
            InvokeViewModelChanged(noTimeout: true);

            SubscribeEvents();
        }

        /// <inheritdoc/>
        public override void SubscribeEvents()
        {
            if (_subscribed)
            {
                return;
            }
            base.SubscribeEvents();
            _subscribed = true;
        }

        /// <inheritdoc/>
        public override void UnsubscribeEvents()
        {
            if (!_subscribed)
            {
                return;
            }
            base.UnsubscribeEvents();
            _subscribed = false;
        }

        #endregion

        #region Private Methods

        private void NotifyDemoLightLevelChanged()
        {
            // The handler is read into a local once, so the null check and the call use the same
            // delegate.
            var handler = DemoPowerLevelChanged;
            if (handler == null)
            {
                return;
            }

            handler(this, new DemoEventArgs { LightLevel = DemoLightLevel });
        }

        #endregion
    }
}
