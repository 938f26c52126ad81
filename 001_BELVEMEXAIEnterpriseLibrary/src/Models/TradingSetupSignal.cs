using System.Security.Cryptography;
using System.Text;

namespace BELVEMEX.AI.Enterprise.Library.Models;

/// <summary>
/// نمایانگر یک سیگنال ستاپ تجاری شناسایی شده
/// </summary>
public class TradingSetupSignal
{
	/// <summary>
	/// نماد معاملاتی
	/// </summary>
	public string Symbol { get; set; } = string.Empty;

	/// <summary>
	/// تایم‌فریم تحلیل
	/// </summary>
	public string Timeframe { get; set; } = string.Empty;

	/// <summary>
	/// نوع ستاپ شناسایی شده
	/// </summary>
	public TradingSetupType SetupType { get; init; }

	/// <summary>
	/// جهت کلی ستاپ (خرید/فروش)
	/// </summary>
	public SetupDirection Direction { get; init; }

	/// <summary>
	/// قدرت سیگنال (۱ تا ۵ - نماد کیفیت ستاپ)
	/// </summary>
	public int Strength { get; init; }

	/// <summary>
	/// قیمت فعلی هنگام شناسایی ستاپ
	/// </summary>
	public decimal CurrentPrice { get; init; }

	/// <summary>
	/// محدوده قیمتی پیشنهادی ورود (Entry Zone)
	/// </summary>
	public decimal SuggestedEntry { get; init; }

	/// <summary>
	/// حد ضرر پیشنهادی (Stop Loss)
	/// </summary>
	public decimal SuggestedStopLoss { get; set; }

	/// <summary>
	/// تارگت اول (Take Profit 1)
	/// </summary>
	public decimal SuggestedTakeProfit1 { get; set; }

	/// <summary>
	/// تارگت دوم (Take Profit 2) - اختیاری
	/// </summary>
	public decimal? SuggestedTakeProfit2 { get; set; }

	/// <summary>
	/// نسبت ریسک به ریوارد (R:R)
	/// </summary>
	public decimal RiskRewardRatio { get; init; }

	/// <summary>
	/// توضیح کوتاه ستاپ (مثال: "تأیید CHOCH در ناحیه پرایس دیسکانت با OB مثبت")
	/// </summary>
	public string Summary { get; init; } = string.Empty;

	/// <summary>
	/// توضیح ناحیه ورود (مثال: "Entry at OB و FVG قیمت")
	/// </summary>
	public string EntryZoneDescription { get; init; } = string.Empty;

	/// <summary>
	/// زمان شناسایی ستاپ (UTC)
	/// </summary>
	public DateTime DetectedAtUtc { get; init; }

	/// <summary>
	/// شماره کندل ورود - نمایه کندلی که سیگنال روی آن شناسایی شده
	/// </summary>
	public int EntryCandleIndex { get; init; }

	/// <summary>
	/// تایم‌استمپ یونیکس کندل ورود
	/// </summary>
	public long EntryCandleTimestamp { get; init; }

	/// <summary>
	/// تایم‌استمپ آخرین کندل بسته‌شده موجود هنگام ارزیابی.
	/// </summary>
	public long LastCandleTimestamp { get; init; }

	/// <summary>
	/// مدت هر کندل (ثانیه) - برای محاسبه سن کندلی
	/// </summary>
	public long CandleIntervalSeconds { get; init; }

	/// <summary>
	/// اولین زمان شناسایی (UTC) - پایدار نگه داشته می‌شود حتی وقتی سیگنال تازه‌سازی می‌شود.
	/// </summary>
	public DateTime? FirstDetectedAtUtc { get; set; }

	/// <summary>
	/// اولین شماره کندل شناسایی - پایدار نگه داشته می‌شود حتی وقتی سیگنال تازه‌سازی می‌شود
	/// </summary>
	public int? FirstDetectedCandleIndex { get; set; }

	/// <summary>
	/// اولین تایم‌استمپ کندل شناسایی - پایدار نگه داشته می‌شود حتی وقتی سیگنال تازه‌سازی می‌شود
	/// </summary>
	public long? FirstDetectedCandleTimestamp { get; set; }

	/// <summary>
	/// اولین قیمت شناسایی
	/// </summary>
	public decimal? FirstDetectedPrice { get; set; }

	/// <summary>
	/// حداکثر سن معتبر سیگنال به تعداد کندل
	/// </summary>
	public int MaxValidCandleAge { get; set; } = 8;

	/// <summary>
	/// حداکثر سن (کندل) برای وضعیت «تازه»
	/// </summary>
	public int FreshMaxCandleAge { get; set; } = 2;

	/// <summary>
	/// حداکثر سن (کندل) برای وضعیت «معتبر»
	/// </summary>
	public int ValidMaxCandleAge { get; set; } = 5;

	/// <summary>
	/// حداکثر سن (کندل) برای وضعیت «رو به انقضا»
	/// </summary>
	public int AgingMaxCandleAge { get; set; } = 8;

	/// <summary>
	/// حداکثر زمان سپری‌شده (دقیقه) برای وضعیت «تازه»
	/// </summary>
	public int FreshMaxMinutes { get; set; } = 60;

	/// <summary>
	/// حداکثر زمان سپری‌شده (دقیقه) برای وضعیت «معتبر»
	/// </summary>
	public int ValidMaxMinutes { get; set; } = 240;

	/// <summary>
	/// حداکثر زمان سپری‌شده (دقیقه) برای وضعیت «رو به انقضا»
	/// </summary>
	public int AgingMaxMinutes { get; set; } = 720;

	/// <summary>
	/// سن سیگنال به تعداد کندل
	/// </summary>
	public int CandleAge
	{
		get
		{
			// A non-positive interval would make the division meaningless or throw, so age is
			// reported as zero candles.
			if (CandleIntervalSeconds <= 0)
				return 0;
			// The entry candle timestamp wins; the first-detected timestamp is only a fallback
			// when the entry one is unset (zero or negative).
			var anchorTs = EntryCandleTimestamp > 0
				? EntryCandleTimestamp
				: FirstDetectedCandleTimestamp;
			if (anchorTs is null)
				return 0;
			// Example: last candle at 7200, anchor at 3600, interval 900 gives 3600 / 900 = 4
			// candles; partial candles are truncated, so 3599 seconds is 3 candles.
			var ageSeconds = LastCandleTimestamp - anchorTs.Value;
			// A last candle at or before the anchor counts as zero age rather than a negative one.
			if (ageSeconds <= 0)
				return 0;
			return (int)(ageSeconds / CandleIntervalSeconds);
		}
	}

	/// <summary>
	/// زمان سپری شده از شناسایی اولیه تا زمان شناسایی فعلی
	/// </summary>
	public TimeSpan TimeSinceFirstDetection
	{
		get
		{
			if (!FirstDetectedAtUtc.HasValue)
				return TimeSpan.Zero;
			// Measured against DetectedAtUtc, not the clock, so it stays fixed until the signal is
			// re-detected.
			return DetectedAtUtc - FirstDetectedAtUtc.Value;
		}
	}

	/// <summary>
	/// زمان سپری‌شده از کندل ورود تا الان (دقیقه) بر اساس ساعت فعلی UTC
	/// </summary>
	public int ElapsedMinutes
	{
		get
		{
			// Unlike CandleAge, this has no fallback to the first-detected timestamp, so an unset
			// entry timestamp always counts as fresh on the minute scale.
			if (EntryCandleTimestamp <= 0)
				return 0;
			// Depends on the current UTC clock, so the value, and through it Validity, changes
			// between reads of the same object.
			var ageSeconds = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - EntryCandleTimestamp;
			if (ageSeconds <= 0)
				return 0;
			// Example: 5400 seconds gives 90 minutes; remaining seconds are truncated.
			return (int)(ageSeconds / 60);
		}
	}

	/// <summary>
	/// محاسبه اعتبار زمانی سیگنال بر اساس دو بعد:
	/// 1. سن در تعداد کندل (نشان‌دهنده مرتبط بودن با ساختار بازار)
	/// 2. سن در دقیقه (نشان‌دهنده تازگی از نظر زمانی)
	/// بدترین وضعیت از این دو برگردانده می‌شود.
	/// </summary>
	public SignalValidity Validity
	{
		get
		{
			// ۱. ارزیابی بر اساس تعداد کندل
			var candleAge = CandleAge;
			// Thresholds are inclusive and checked in order, so they must rise Fresh, Valid,
			// Aging; with defaults 2, 5 and 8, age 3 is Valid and age 9 is Expired.
			var candleValidity = candleAge <= FreshMaxCandleAge ? SignalValidity.Fresh
				: candleAge <= ValidMaxCandleAge ? SignalValidity.Valid
				: candleAge <= AgingMaxCandleAge ? SignalValidity.Aging
				: SignalValidity.Expired;

			// ۲. ارزیابی بر اساس زمان (دقیقه)
			var elapsedMinutes = ElapsedMinutes;
			// With defaults 60, 240 and 720, 61 minutes is Valid and 721 minutes is Expired.
			var minuteValidity = elapsedMinutes <= FreshMaxMinutes ? SignalValidity.Fresh
				: elapsedMinutes <= ValidMaxMinutes ? SignalValidity.Valid
				: elapsedMinutes <= AgingMaxMinutes ? SignalValidity.Aging
				: SignalValidity.Expired;

			// Relies on the enum values rising from Fresh to Expired; taking the larger value
			// returns the worse of the two ratings, e.g. Fresh by candles and Aging by minutes
			// gives Aging.
			return (SignalValidity)Math.Max((int)candleValidity, (int)minuteValidity);
		}
	}

	/// <summary>
	/// توصیف متنی اعتبار زمانی سیگنال به زبان فارسی
	/// </summary>
	public string ValidityName => Validity switch
	{
		SignalValidity.Fresh => "تازه",
		SignalValidity.Valid => "معتبر",
		SignalValidity.Aging => "رو به انقضا",
		SignalValidity.Expired => "منقضی",
		_ => "نامشخص"
	};

	/// <summary>
	/// رنگ بندی براساس اعتبار سیگنال
	/// </summary>
	public string ValidityColor => Validity switch
	{
		SignalValidity.Fresh => "#26A69A",  // سبز - تازه
		SignalValidity.Valid => "#42A5F5",  // آبی - معتبر
		SignalValidity.Aging => "#FFA726",  // نارنجی - رو به انقضا
		SignalValidity.Expired => "#EF5350", // قرمز - منقضی
		_ => "#546E7A"
	};

	/// <summary>
	/// بیانگر اینکه آیا سیگنال هنوز قابل استفاده برای ورود پیشنهادی است یا خیر
	/// سیگنال‌های منقضی شده یا قیمت جلو پریده را مسدود می‌کند
	/// </summary>
	public bool IsValidForEntry => Validity != SignalValidity.Expired
									&& !PriceAlreadyPassed;

	/// <summary>
	/// نشان می‌دهد آیا قیمت از قبل به هدف یا حد ضرر ستاپ رسیده است.
	/// </summary>
	public bool PriceAlreadyPassed { get; set; }

	/// <summary>
	/// نتیجهٔ نظری این ستاپ بر اساس مسیر OHLC: Pending، هدف اول، هدف دوم، سربه‌سر یا ضرر.
	/// </summary>
	public SignalTheoreticalResult TheoreticalResult { get; set; } = SignalTheoreticalResult.Pending;

	/// <summary>
	/// نشان می‌دهد که هدف 1 رسیده است و استاپ باید به نقطه ورود منتقل شود.
	/// </summary>
	public bool Tp1Hit { get; set; }

	/// <summary>
	/// زمان رسیدن به هدف 1 (UTC).
	/// </summary>
	public DateTime? Tp1HitAtUtc { get; set; }

	/// <summary>
	/// قیمت رسیدن به هدف 1.
	/// </summary>
	public decimal? Tp1HitPrice { get; set; }

	/// <summary>
	/// بررسی عبور قیمت با یک قیمت زنده.
	/// </summary>
	public bool HasPriceAlreadyPassed(decimal livePrice)
	{
		// Using one price for live, high and low checks a single tick instead of a whole candle
		// range.
		return HasPriceAlreadyPassed(livePrice, livePrice, livePrice);
	}

	/// <summary>
	/// بررسی قیمت زنده، بالا و پایین کندل برای تطابق کامل با مسیر OHLC.
	/// پس از رسیدن به هدف 1 حد ضرر به نقطه ورود منتقل می‌شود و هدف بعدی TP2 است.
	/// </summary>
	public bool HasPriceAlreadyPassed(decimal livePrice, decimal highPrice, decimal lowPrice)
	{
		// A non-positive live price is treated as no data and never counts as passed, even if high
		// and low would.
		if (livePrice <= 0) return false;

		// After TP1 the stop is at entry and TP2 is the only target; without TP2 only a return to
		// entry counts.
		if (Tp1Hit)
		{
			if (Direction == SetupDirection.Long)
			{
				var takenStop = lowPrice <= SuggestedEntry;
				var movedTarget = SuggestedTakeProfit2.HasValue && highPrice >= SuggestedTakeProfit2.Value;
				return takenStop || movedTarget;
			}

			// Short side of the same rule: a high back up to entry covers the moved stop, and a
			// low at TP2 reaches the target.
			var coveredStop = highPrice >= SuggestedEntry;
			var coveredTarget = SuggestedTakeProfit2.HasValue && lowPrice <= SuggestedTakeProfit2.Value;
			return coveredStop || coveredTarget;
		}

		// لانگ: اگر قیمت بالای هدف 1 یا پایین حد ضرر باشد => منقضی شده
		if (Direction == SetupDirection.Long)
		{
			// Comparisons are inclusive, so touching a level exactly counts as reaching it.
			return highPrice >= SuggestedTakeProfit1 || lowPrice <= SuggestedStopLoss;
		}

		// شورت: اگر قیمت پایین هدف 1 یا بالای حد ضرر باشد => منقضی شده
		return lowPrice <= SuggestedTakeProfit1 || highPrice >= SuggestedStopLoss;
	}

	/// <summary>
	/// ارزیابی نتیجهٔ نظری با یک قیمت زنده.
	/// </summary>
	public SignalTheoreticalResult EvaluateTheoreticalResult(decimal livePrice)
	{
		return EvaluateTheoreticalResult(livePrice, livePrice, livePrice);
	}

		/// <summary>
		/// ارزیابی نتیجهٔ نظری ستاپ از روی قیمت زنده، بالا و پایین کندل.
		/// اگر هدف و حد ضرر در یک کندل با هم تماس داشته باشند،
		/// نتیجه به نفع حد ضرر در نظر گرفته می‌شود.
		/// </summary>
		public SignalTheoreticalResult EvaluateTheoreticalResult(decimal livePrice, decimal highPrice, decimal lowPrice)
		{
			// As in HasPriceAlreadyPassed, a non-positive live price leaves the result Pending
			// whatever high and low say.
			if (livePrice <= 0) return SignalTheoreticalResult.Pending;

		if (Direction == SetupDirection.Long)
		{
			if (!Tp1Hit)
			{
				// One candle can touch both levels with no way to tell which came first, so the
				// stop is assumed to have come first.
				var hitTp1 = highPrice >= SuggestedTakeProfit1;
				var hitStopBeforeTp1 = lowPrice <= SuggestedStopLoss;
				// Stop-first ambiguity resolution at OHLC bar
				if (hitTp1 && hitStopBeforeTp1) return SignalTheoreticalResult.HitStopLoss;
				if (hitTp1) return SignalTheoreticalResult.HitTakeProfit;
				if (hitStopBeforeTp1) return SignalTheoreticalResult.HitStopLoss;
			}
			else
			{
				// پس از هدف 1: حد ضرر به ورود منتقل می‌شود و هدف بعدی TP2 است.
				var hitEntryFirst = lowPrice <= SuggestedEntry;
				// When TP2 and entry fall in the same candle, break-even is chosen over TP2 by the
				// same stop-first rule.
				var hitTp2First = SuggestedTakeProfit2.HasValue && highPrice >= SuggestedTakeProfit2.Value;
				// Stop-first (ورود) ambiguity resolution at OHLC bar
				if (hitTp2First && hitEntryFirst) return SignalTheoreticalResult.HitBreakEven;
				if (hitTp2First) return SignalTheoreticalResult.HitTakeProfit2;
				if (hitEntryFirst) return SignalTheoreticalResult.HitBreakEven;
			}
		}
		else // Short
		{
			if (!Tp1Hit)
			{
				// Short mirror: TP1 lies below and the stop above, so low and high swap roles.
				var hitTp1 = lowPrice <= SuggestedTakeProfit1;
				var hitStopBeforeTp1 = highPrice >= SuggestedStopLoss;
				// Stop-first ambiguity resolution at OHLC bar
				if (hitTp1 && hitStopBeforeTp1) return SignalTheoreticalResult.HitStopLoss;
				if (hitTp1) return SignalTheoreticalResult.HitTakeProfit;
				if (hitStopBeforeTp1) return SignalTheoreticalResult.HitStopLoss;
			}
			else
			{
				// After TP1 on a short, a high back to entry means break-even.
				var hitEntryFirst = highPrice >= SuggestedEntry;
				var hitTp2First = SuggestedTakeProfit2.HasValue && lowPrice <= SuggestedTakeProfit2.Value;
				// Stop-first (ورود) ambiguity resolution at OHLC bar
				if (hitTp2First && hitEntryFirst) return SignalTheoreticalResult.HitBreakEven;
				if (hitTp2First) return SignalTheoreticalResult.HitTakeProfit2;
				if (hitEntryFirst) return SignalTheoreticalResult.HitBreakEven;
			}
		}

		// Reached when no level was touched, including after TP1 with no TP2 and price still above
		// entry for a long.
		return SignalTheoreticalResult.Pending;
	}

	/// <summary>
	/// ارزیابی نظری و برچسب‌گذاری PriceAlreadyPassed
	/// </summary>
	public bool EvaluateAndMarkPriceAlreadyPassed(decimal livePrice)
	{
		return EvaluateAndMarkPriceAlreadyPassed(livePrice, livePrice, livePrice);
	}

	/// <summary>
	/// ارزیابی کامل OHLC با پشتیبانی از هدف جزئی 1
	/// </summary>
	public bool EvaluateAndMarkPriceAlreadyPassed(decimal livePrice, decimal highPrice, decimal lowPrice)
	{
		// This first call runs with Tp1Hit still false, so it tests the original stop and TP1.
		var result = EvaluateTheoreticalResult(livePrice, highPrice, lowPrice);

		// اگر هدف 1 جدیداً در این بررسی رخ داده:
		if (!Tp1Hit && result == SignalTheoreticalResult.HitTakeProfit)
		{
			// Tp1Hit must be set before the second evaluation below, which switches it to entry
			// and TP2.
			Tp1Hit = true;
			Tp1HitAtUtc = DateTime.UtcNow;
			// The live price is stored, not the TP1 level, so it can differ from
			// SuggestedTakeProfit1 when a candle high crossed it.
			Tp1HitPrice = livePrice;

			// در حالت تک‌هدفه (فقط هدف 1)، ستاپ همان لحظه بسته می‌شود:
			if (SuggestedTakeProfit2 == null)
			{
				// With no TP2 there is no later target, so reaching TP1 closes the setup.
				PriceAlreadyPassed = true;
				TheoreticalResult = SignalTheoreticalResult.HitTakeProfit;
				return true;
			}

			// در حالت چندهدفه، بررسی می‌کنیم که کندل فعلی
			// به هدف 2 و یا ضرر منتقل‌شده رسیده است یا خیر
			var resultAfterTp1 = EvaluateTheoreticalResult(livePrice, highPrice, lowPrice);
			// The same candle that reached TP1 may also have reached TP2 or come back to entry, so
			// it is checked again at once.
			if (resultAfterTp1 != SignalTheoreticalResult.Pending)
			{
				PriceAlreadyPassed = true;
				TheoreticalResult = resultAfterTp1;
				return true;
			}
			
			// در غیر این صورت ستاپ با حد ضرر روی نقطه ورود باز می‌ماند
			return false;
		}

		// Pending leaves PriceAlreadyPassed and TheoreticalResult as they were; a result is
		// written only once it is final.
		if (result == SignalTheoreticalResult.Pending)
		{
			return false;
		}

		// Reached for a stop before TP1, or for TP2 or break-even once Tp1Hit was already set on
		// an earlier call.
		PriceAlreadyPassed = true;
		TheoreticalResult = result;
		return true;
	}

	/// <summary>
	/// تعداد تأییدیه‌های محقق شده
	/// </summary>
	public int ConfirmationCount { get; init; }

	/// <summary>
	/// حداکثر تعداد تأییدیه‌های ممکن
	/// </summary>
	public int MaxConfirmations { get; init; }

	/// <summary>
	/// تأییدیه‌های جزئی شرکت‌کننده در شناسایی ستاپ
	/// </summary>
	public List<SetupConfirmation> Confirmations { get; init; } = [];

	/// <summary>
	/// ZigZag snapshot serialized as JSON.
	/// </summary>
	public string? ZigZagSnapshotJson { get; set; }

	/// <summary>
	/// اثر انگشت پایدار سیگنال (SHA-256 از نوع ستاپ، نماد، تایم‌فریم، جهت، ورود، حد ضرر و شناسهٔ زمانی).
	/// </summary>
	public string ComputeFingerprint()
	{
		// Without an entry timestamp, detection time rounded to the minute is the identity, with
		// first detection preferred, so re-detections within the same minute give the same
		// fingerprint.
		var identity = EntryCandleTimestamp > 0
			? EntryCandleTimestamp.ToString(System.Globalization.CultureInfo.InvariantCulture)
			: (FirstDetectedAtUtc ?? DetectedAtUtc).ToString("yyyyMMddHHmm", System.Globalization.CultureInfo.InvariantCulture);

		// Invariant culture and fixed 8-decimal prices keep the text, and so the hash, the same
		// across machine locales.
		var raw = string.Format(
			System.Globalization.CultureInfo.InvariantCulture,
			"{0}|{1}|{2}|{3}|{4:F8}|{5:F8}|{6}",
			SetupType, Symbol, Timeframe, Direction, SuggestedEntry, SuggestedStopLoss, identity);

		// Lower-case hex of the 32-byte hash gives a 64-character string.
		return Convert.ToHexString(
			SHA256.HashData(Encoding.UTF8.GetBytes(raw)))
			.ToLowerInvariant();
	}

	/// <summary>
	/// درصد تأییدیه کلی ستاپ بین صفر و صد
	/// </summary>
	public int ConfidencePercent => MaxConfirmations <= 0
		? 0
		: (int)Math.Round(ConfirmationCount * 100.0 / MaxConfirmations);

	/// <summary>
	/// امتیاز مرکب کیفیت سیگنال (صفر تا صد)
	/// </summary>
	public int CompositeScore { get; set; }

	/// <summary>
	/// برچسب فارسی رده‌بندی کیفیت ترکیبی سیگنال
	/// </summary>
	public string CompositeScoreLabel => CompositeScore switch
	{
		>= 80 => "عالی",
		>= 60 => "خوب",
		>= 40 => "متوسط",
		>= 20 => "ضعیف",
		_ => "خیلی ضعیف"
	};

	/// <summary>
	/// رنگ HEX هم‌راستا با برچسب امتیاز مرکب کیفیت
	/// </summary>
	public string CompositeScoreColor => CompositeScore switch
	{
		>= 80 => "#26A69A",
		>= 60 => "#42A5F5",
		>= 40 => "#FFA726",
		>= 20 => "#FF7043",
		_ => "#EF5350"
	};

	/// <summary>
	/// Strength shown as stars on a 5-star scale
	/// </summary>
	public string StrengthStars => Strength switch
	{
		5 => "★★★★★",
		4 => "★★★★☆",
		3 => "★★★☆☆",
		2 => "★★☆☆☆",
		1 => "★☆☆☆☆",
		_ => "☆☆☆☆☆"
	};

	/// <summary>
	/// نام نمایشی ستاپ
	/// </summary>
	public string SetupName => SetupType switch
	{
		TradingSetupType.SmcConfluence => "SMC Confluence",
		TradingSetupType.ChochReversal => "CHOCH Reversal",
		TradingSetupType.MtfOrderBlockCluster => "MTF-OB Cluster",
		TradingSetupType.FvgRebalance => "FVG Rebalance",
		TradingSetupType.BosObContinuation => "BOS + OB Continuation",
		TradingSetupType.IctStrategy => "ICT Strategy",
		TradingSetupType.IctV2Strategy => "ICT V2 Strategy",
		_ => "Unknown"
	};

	/// <summary>
	/// نام فارسی جهت
	/// </summary>
	public string DirectionName => Direction == SetupDirection.Long ? "خرید (Long)" : "فروش (Short)";

	/// <summary>
	/// رنگ کد Hex کاربری
	/// </summary>
	public string DirectionColor => Direction == SetupDirection.Long ? "#26A69A" : "#EF5350";

	/// <summary>
	/// شناسهٔ نسخهٔ ستاپ مرتبط با سیگنال
	/// </summary>
	public int? SetupVersionId { get; set; }

	/// <summary>
	/// متادیتای تحلیل شامل یافته‌های شاخص‌های فرعی، ساختار ست آپ، حالت‌های خروج و پارامترهای اجرای استراتژی
	/// </summary>
	public Dictionary<string, object> SetupMetadata { get; init; } = [];

	/// <summary>
	/// برای مشخص‌سازی نحوه اجرای سیگنال. مقدار پیش‌فرض JournalOnly است.
	/// </summary>
	public string AutomationMode { get; set; } = "JournalOnly";

	/// <summary>
	/// The candle age part is shown only when a first-detected candle index exists, though
	/// CandleAge itself does not use that index.
	/// </summary>
	public override string ToString()
	{
		var candleInfo = FirstDetectedCandleIndex.HasValue
			? string.Format(System.Globalization.CultureInfo.InvariantCulture, " | عمر: {0} کندل ({1})", CandleAge, ValidityName)
			: "";
		return string.Format(
			System.Globalization.CultureInfo.InvariantCulture,
			"[{0}] {1} | {2} | قدرت: {3} | R:R {4:F1} | اطمینان: {5}%{6}",
			SetupName, DirectionName, EntryZoneDescription, StrengthStars, RiskRewardRatio, ConfidencePercent, candleInfo);
	}
}
