using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using LorreTro.Manager.Tools.Properties;
using log4net;

namespace LorreTro.Manager.Tools
{
	/// <summary>
	/// The start-up window, on a thread of its own while the program loads. Its progress bar
	/// follows the status calls of the previous start: when a run closes it, the share of the
	/// loading time at which each status came and the bar step per timer tick are stored
	/// (SplashScreenXmlStorage) and drive the bar of the next start.
	/// </summary>
	public class SplashScreen : Form
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public const string StoredFileName = "SplashScreen.xml";

		private const int TimerInterval = 50;
		private const double OpacityIncrement = .05;
		private const double OpacityDecrement = .08;
		private static readonly TimeSpan ShowTimeout = TimeSpan.FromSeconds(30);

		private static volatile SplashScreen _form;
		private static volatile string _status = string.Empty;

		private readonly object _sync = new object();
		private readonly List<double> _actualTimes = new List<double>();
		private List<double> _previousFractions;
		private DateTime _start;
		private bool _started;
		private bool _firstLaunch;
		private int _index;
		private double _completionFraction;
		private double _lastCompletionFraction;
		private double _incrementPerTick = .015;
		private int _actualTicks;
		private double _opacity;
		private volatile bool _closing;

		private readonly Label _labelStatus;
		private readonly Label _labelTimeRemaining;
		private readonly Panel _panelProgress;
		private readonly System.Windows.Forms.Timer _timer;

		private SplashScreen()
		{
			var image = Resources.startup_window_static;
			FormBorderStyle = FormBorderStyle.None;
			StartPosition = FormStartPosition.CenterScreen;
			ShowInTaskbar = false;
			ClientSize = image.Size;
			BackgroundImage = image;
			Opacity = 0;

			_labelStatus = new Label { AutoSize = false, BackColor = Color.Transparent, Bounds = new Rectangle(10, ClientSize.Height - 52, ClientSize.Width - 20, 16) };
			_panelProgress = new Panel { BackColor = SystemColors.Highlight, Bounds = new Rectangle(10, ClientSize.Height - 32, 0, 8) };
			_labelTimeRemaining = new Label { AutoSize = false, BackColor = Color.Transparent, TextAlign = ContentAlignment.MiddleRight, Bounds = new Rectangle(10, ClientSize.Height - 20, ClientSize.Width - 20, 16) };
			Controls.AddRange(new Control[] { _labelStatus, _panelProgress, _labelTimeRemaining });

			_timer = new System.Windows.Forms.Timer { Interval = TimerInterval };
			_timer.Tick += TimerTick;
			_timer.Start();
		}

		/// <summary>
		/// Shows the window on a thread of its own (named after <paramref name="name"/>) and
		/// returns once it is up. Throws InvalidOperationException when it cannot be shown.
		/// </summary>
		public static void ShowSplashScreen(string name)
		{
			if (_form != null)
				return;

			Exception error = null;
			// Not disposed: the window's thread may still set it after a timeout here.
			var shown = new ManualResetEvent(false);
			var thread = new Thread(() =>
			{
				SplashScreen form;
				try
				{
					form = new SplashScreen();
					form.HandleCreated += (s, e) => shown.Set();
					_form = form;
				}
				catch (Exception ex)
				{
					error = ex;
					shown.Set();
					return;
				}
				Application.Run(form);
			}) { IsBackground = true, Name = name };
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();

			if (!shown.WaitOne(ShowTimeout) || error != null)
			{
				_form = null;
				throw new InvalidOperationException("The splash screen cannot be shown.", error);
			}
		}

		/// <summary>
		/// Fades the window out; it stores the progress of this start and closes itself.
		/// </summary>
		public static void CloseForm()
		{
			var form = _form;
			_form = null;
			if (form != null)
				form._closing = true;
		}

		public static bool IsClosed()
		{
			return _form == null;
		}

		/// <summary>
		/// Shows the status and marks a point of the loading.
		/// </summary>
		public static void SetStatus(string status)
		{
			_status = status;
			var form = _form;
			if (form != null)
				form.SetReference();
		}

		private double ElapsedMilliseconds()
		{
			return (DateTime.Now - _start).TotalMilliseconds;
		}

		private void SetReference()
		{
			lock (_sync)
			{
				if (!_started)
				{
					_started = true;
					ReadIncrements();
					_start = DateTime.Now;
				}

				_actualTimes.Add(ElapsedMilliseconds());
				_lastCompletionFraction = _completionFraction;
				if (_previousFractions != null && _index < _previousFractions.Count)
					_completionFraction = _previousFractions[_index++];
				else
					_completionFraction = _index > 0 ? 1 : 0;
			}
		}

		private void ReadIncrements()
		{
			double increment;
			if (double.TryParse(SplashScreenXmlStorage.Interval, NumberStyles.Float, CultureInfo.InvariantCulture, out increment) && increment > 0)
				_incrementPerTick = increment;

			var percents = SplashScreenXmlStorage.Percents;
			if (string.IsNullOrWhiteSpace(percents))
			{
				_firstLaunch = true;
				return;
			}

			_previousFractions = new List<double>();
			foreach (var percent in percents.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
			{
				double fraction;
				if (double.TryParse(percent, NumberStyles.Float, CultureInfo.InvariantCulture, out fraction))
					_previousFractions.Add(fraction);
			}
		}

		private void StoreIncrements()
		{
			lock (_sync)
			{
				if (!_started)
					return;

				var total = ElapsedMilliseconds();
				SplashScreenXmlStorage.Percents = string.Join(" ",
					_actualTimes.Select(t => (t / total).ToString("0.####", CultureInfo.InvariantCulture)));
				if (_actualTicks > 0)
					SplashScreenXmlStorage.Interval = (1.0 / _actualTicks).ToString("0.000000", CultureInfo.InvariantCulture);
			}
		}

		private void TimerTick(object sender, EventArgs e)
		{
			_labelStatus.Text = _status;

			if (_closing)
			{
				_opacity -= OpacityDecrement;
				if (_opacity > 0)
				{
					Opacity = _opacity;
					return;
				}

				_timer.Stop();
				try
				{
					StoreIncrements();
				}
				catch (Exception ex)
				{
					// The next start then shows the bar without the stored progress.
					Log.Warn("Store splash screen progress failed", ex);
				}
				Close();
				return;
			}

			_actualTicks++;
			if (_opacity < 1)
			{
				_opacity = Math.Min(1, _opacity + OpacityIncrement);
				Opacity = _opacity;
			}

			lock (_sync)
			{
				if (_firstLaunch || _lastCompletionFraction >= _completionFraction)
					return;

				_lastCompletionFraction = Math.Min(_completionFraction, _lastCompletionFraction + _incrementPerTick);
			}

			_panelProgress.Width = (int)(_lastCompletionFraction * (ClientSize.Width - 20));
			var seconds = (int)Math.Ceiling((1 - _lastCompletionFraction) / _incrementPerTick * TimerInterval / 1000);
			_labelTimeRemaining.Text = seconds <= 1
				? Resources.OneSecondRemaining
				: string.Format(Resources.SecondsRemainingFormat, seconds);
		}
	}
}
