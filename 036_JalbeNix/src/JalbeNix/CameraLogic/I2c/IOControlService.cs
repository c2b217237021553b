/*
 * Front end over an ICachedFPGACommunication controller. Most methods forward to the controller
 * when one is set; otherwise they log a warning and return a fallback value. Output pin changes go
 * into the controller's pin cache and reach hardware only on Flush or Refresh, either requested by
 * the caller or triggered by sendIfChanged. Hardware settings are fetched in Initialize, and later
 * IsoV24/IsoGnd changes on them are pushed to the controller. SetController moves the IOChanged
 * subscription so the current controller's pin events are relayed to this service's subscribers.
 */
namespace JalbeNix.CameraLogic.I2c
{
	using System;
	using System.ComponentModel;

	using NLog;

	using JalbeNix.Controller.Contracts;
	using JalbeNix.Controller.Timing;
	using JalbeNix.Controller.V3;

	using TubeContracts.Configuration;
	using TubeContracts.Enums;
	using TubeContracts.Hardware;
	using TubeContracts.Infrastructure;

	using JalbeNix.ServiceRegistry;

	public class IOControlService : IIOControlService, IInitializableService
	{
		private IHardwareSettings m_HardwareSettings;

		public bool Initialized
		{
			get
			{
				// Reflects only whether hardware settings were obtained; a controller may still be
				// absent.
				return this.m_HardwareSettings != null;
			}
		}

		#region IInitializableService

		public ServiceType ServiceType
		{
			get { return ServiceType.IOControl; }
		}

		/// <summary>
		/// If the settings entry is missing or not an IHardwareSettings, the cast yields null and
		/// Initialized stays false, so a later call tries again. The early return keeps the
		/// PropertyChanged handler from being attached twice.
		/// </summary>
		public void Initialize()
		{
			if (this.Initialized)
			{
				return;
			}

			this.m_HardwareSettings = ServiceExtensions.Settings[SettingsType.Hardware] as IHardwareSettings;

			if (this.Initialized)
			{
				this.m_HardwareSettings.PropertyChanged += this.OnHardwareSettingsChanged;
				
			}
		}

		/// <summary>
		/// Property names are matched as string literals, so renaming those properties stops the
		/// forwarding without a compile error. Values already present at Initialize are not pushed;
		/// only later changes are.
		/// </summary>
		private void OnHardwareSettingsChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "IsoV24":
					this.SetIsoV24(this.m_HardwareSettings.IsoV24);
					break;
				case "IsoGnd":
					this.SetIsoGnd(this.m_HardwareSettings.IsoGnd);
					break;
			}
		}

#endregion

		/// <summary>
		/// Both events start with an empty handler, so they can be raised without a null check even
		/// when nobody subscribed.
		/// </summary>
		public event Action<IOPins> IOChanged = (c) => { };

		private ICachedFPGACommunication m_Controller;

        /// <summary>
        /// Pins in this mask are left untouched by ClearIO. Until SetClearIOIgnoreMask is called it
        /// holds the default IOPins value.
        /// </summary>
        private IOPins m_ClearMask;

		public event Action<bool> TriggerDisabledChanged = (c) => { };

		public ITimingsCalculator TimingsCalculator
		{
			get
			{
				return this.m_Controller?.TimingsCalculator;
			}
		}

		public I2cStatus LastI2CStatus { get; set; }

		/// <summary>
		/// Register runs in the constructor, before Initialize or SetController.
		/// </summary>
		public IOControlService()
		{
			this.Register();
		}

		/// <summary>
		/// Sets the controller.
		/// </summary>
		/// <param name="controller">The controller.</param>
		public void SetController(ICachedFPGACommunication controller)
		{
			// Unsubscribing the old controller first stops it from still raising into this
			// service. Passing null detaches completely.
			if (this.m_Controller != null)
			{
				this.m_Controller.IOChanged -= this.OnIOChanged;
			}

			this.m_Controller = controller;

			if (this.m_Controller != null)
			{
				this.m_Controller.IOChanged += this.OnIOChanged;
			}
		}

		/// <summary>
		/// Gets the controller.
		/// </summary>
		/// <returns></returns>
		public ICachedFPGACommunication GetController()
		{
			return this.m_Controller;
		}

		public IOPins CurrentOutputs
		{
			get
			{
				// Returns the cached pin state, which includes cache changes that have not been
				// flushed yet.
				return this.m_Controller.PinCache.Pins;
			}
		}

		/// <summary>
		/// Stops the controller.
		/// </summary>
		public void StopController()
		{
			if (this.m_Controller != null)
			{
				this.m_Controller.StopController();
			}
			else
			{
				log.Warn("Called IOControlService without having controller.");
			}
		}

		/// <summary>
		/// Sets the height of the stripe.
		/// </summary>
		/// <param name="stripeHeightInEncoderPulses">The stripe height in encoder pulses.</param>
		public int SetStripeHeight(int stripeHeightInEncoderPulses)
		{
			if (this.m_Controller != null)
			{
				// The controller's return value is passed through and may differ from the
				// requested height; without a controller the input is echoed back.
				return this.m_Controller.SetStripeHeight(stripeHeightInEncoderPulses);
			}
			else
			{
				log.Warn("Called IOControlService without having controller.");
			}
			return stripeHeightInEncoderPulses;
		}

		/// <summary>
		/// Sets the encoder direction.
		/// </summary>
		/// <param name="forward">if set to <c>true</c> [forward].</param>
		public void SetEncoderDirection(bool forward)
		{
			if (this.m_Controller != null)
			{
				this.m_Controller.SetEncoderDirection(forward);
			}
			else
			{
				log.Warn("Called IOControlService without having controller.");
			}
		}

		/// <summary>
		/// Sets the bidirectional mode.
		/// </summary>
		/// <param name="bidi">if set to <c>true</c> [bidi].</param>
		public void SetBidirectionalMode(bool bidi)
		{
			if (this.m_Controller != null)
			{
				this.m_Controller.SetBidirectionalMode(bidi);
			}
			else
			{
				log.Warn("Called IOControlService without having controller.");
			}
		}

		/// <summary>
		/// Sets the cp mode.
		/// </summary>
		/// <param name="cp">if set to <c>true</c> [cp].</param>
		public void SetCPMode(bool cp)
		{
			if (this.m_Controller != null)
			{
				this.m_Controller.SetCPMode(cp);
			}
			else
			{
				log.Warn("Called IOControlService without having controller.");
			}
		}

		/// <summary>
		/// Sets the ev mode.
		/// </summary>
		/// <param name="ev">if set to <c>true</c> [ev].</param>
		public void SetEVMode(bool ev)
		{
			if (this.m_Controller != null)
			{
				this.m_Controller.SetEVMode(ev);
			}
			else
			{
				log.Warn("Called IOControlService without having controller.");
			}
		}

		/// <summary>
		/// Sets the iso GND.
		/// </summary>
		/// <param name="enabled">if set to <c>true</c> [enabled].</param>
		public void SetIsoGnd(bool enabled)
		{
			if (this.m_Controller != null)
			{
				this.m_Controller.SetIsoGnd(enabled);
			}
			else
			{
				log.Warn("Called IOControlService without having controller.");
			}
		}

		/// <summary>
		/// Sets the iso V24.
		/// </summary>
		/// <param name="enabled">if set to <c>true</c> [enabled].</param>
		public void SetIsoV24(bool enabled)
		{
			if (this.m_Controller != null)
			{
				this.m_Controller.SetIsoV24(enabled);
			}
			else
			{
				log.Warn("Called IOControlService without having controller.");
			}
		}

		/// <summary>
		/// Sets the encoder multiplier.
		/// </summary>
		/// <param name="multiplier">The multiplier.</param>
		public void SetEncoderMultiplier(int multiplier)
		{
			if (this.m_Controller != null)
			{
				this.m_Controller.SetEncoderMultiplier(multiplier);
			}
			else
			{
				log.Warn("Called IOControlService without having controller.");
			}
		}

		/// <summary>
		/// Sets the length.
		/// </summary>
		/// <param name="address">The address.</param>
		/// <param name="eagleView">if set to <c>true</c> [eagle view].</param>
		/// <param name="duration">The length.</param>
		public void SetDuration(TimeRegister address, bool eagleView, TimeSpan duration)
		{
			if (this.m_Controller != null)
			{
				this.m_Controller.SetDuration(address, eagleView, duration);

			}
			else
			{
				log.Warn("Called IOControlService without having controller.");
			}
		}

		/// <summary>
		/// Sets the global trigger status.
		/// </summary>
		/// <param name="enabled">if set to <c>true</c> [enabled].</param>
		public void SetGlobalTrigger(bool enabled)
		{
			if (this.m_Controller != null)
			{
				this.m_Controller.SetGlobalTrigger(enabled);
				// Subscribers receive the inverse of enabled, so true means the trigger is now
				// disabled. The event fires only when a controller is present.
				this.TriggerDisabledChanged(!enabled);
			}
			else
			{
				log.Warn("Called IOControlService without having controller.");
			}
		}

		public void SendTestData(byte d1, byte d2)
		{
			if (this.m_Controller != null)
			{
				this.m_Controller.SendTestData(d1, d2);
			}
			else
			{
				log.Warn("Called IOControlService without having controller.");
			}
		}

		public int ReadRegister(AddressNames address)
		{
			if (this.m_Controller != null)
			{
				return this.m_Controller.ReadRegister(address);
			}
			else
			{
				log.Warn("Called IOControlService without having controller.");
			}
			// -1 is the fallback when no controller is set; callers must not treat it as a
			// register value.
			return -1;
		}

		/// <summary>
		/// force chooses controller.Refresh; otherwise controller.Flush is used.
		/// </summary>
		public void Refresh(bool force = false)
		{
			if (this.m_Controller != null)
			{
				if (force)
				{
					this.m_Controller.Refresh();
				}
				else
				{
					this.m_Controller.Flush();
				}
			}
			else
			{
				log.Warn("Called IOControlService without having controller.");
			}
		}

		public void ResetIO(IOPins mask, bool sendIfChanged = false)
		{
			if (this.m_Controller != null)
			{
				// PullDown runs first and always updates the cache. A flush follows only when
				// PullDown reports a change and sendIfChanged is true.
				if (this.m_Controller.PinCache.PullDown(mask) && sendIfChanged)
				{
					this.m_Controller.Flush();
				}
			}
			else
			{
				log.Warn("Called IOControlService without having controller.");
			}
		}


		public void SetIO(IOPins mask, bool sendIfChanged = false)
		{
			if (this.m_Controller != null)
			{
				if (this.m_Controller.PinCache.PullUp(mask) && sendIfChanged)
				{
					this.m_Controller.Flush();
				}
			}
			else
			{
				log.Warn("Called IOControlService without having controller.");
			}
		}

		/// <summary>
		/// Routes to the mask-only SetIO or to ResetIO according to high, keeping their flush
		/// rules.
		/// </summary>
		public void SetIO(IOPins mask, bool high, bool sendIfChanged)
		{
			if (this.m_Controller != null)
			{
				if (high)
				{
					this.SetIO(mask, sendIfChanged);
				}
				else
				{
					this.ResetIO(mask, sendIfChanged);
				}
			}
			else
			{
				log.Warn("Called IOControlService without having controller.");
			}
		}

        public void ClearIO(bool refresh = true)
        {
            if (this.m_Controller != null)
            {
                // The complement is taken on the int value, so every pin outside the ignore mask
                // is pulled low. For example, an ignore mask of pins 0 and 2 clears all other pins
                // and leaves those two as they were.
                this.m_Controller.PinCache.PullDown((IOPins)(~(int)(m_ClearMask)));
                if (refresh)
                {
                    // Refresh is used here, not Flush as in SetIO/ResetIO. Passing refresh=false
                    // leaves the change in the cache only.
                    this.m_Controller.Refresh();
                }
            }
            else
            {
                log.Warn("Called IOControlService without having controller.");
            }
        }

        public void SetClearIOIgnoreMask(IOPins pins)
        {
            this.m_ClearMask = pins;
        }

        /// <summary>
        /// Set software trigger to laser module
        /// </summary>
        /// <param name="frequency"></param>
        /// <returns></returns>
        public double SetSoftwareTrigger(double frequency)
        {
            if (this.m_Controller != null)
            {
                return this.m_Controller.SetTriggerFrequency(frequency);
            }
            else
            {
                log.Warn("Called IOControlService without having controller.");
            }
            // Without a controller the requested frequency is echoed back; otherwise the
            // controller's returned frequency is used.
            return frequency;
        }

		private void OnIOChanged(IOPins obj)
		{
			this.IOChanged(obj);
		}

		private static readonly Logger log = LogManager.GetCurrentClassLogger();
    }
}
