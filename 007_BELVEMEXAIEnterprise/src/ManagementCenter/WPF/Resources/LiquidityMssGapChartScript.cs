/*
 * Embeds a JavaScript overlay that, once run in the chart page, exposes
 * window.BELVEMEX.liquidityMssGap for drawing liquidity levels on a lightweight-charts candlestick
 * series. The host calls setContext and then render with a projection. Render clears everything
 * and returns false on a wrong contract version, duplicate or empty level ids, or missing
 * presentation fields, or, once a context is set, on a mismatched exchange, market type, symbol or
 * revision. Accepted projections are diffed by id and JSON signature, so only changed primitives
 * are detached and re-attached. Drawing, hit testing, click selection and tooltips share one set
 * of toggles, selection and flash state.
 */
namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Resources;

/// <summary>
/// Isolated lightweight-charts primitives for pending MSS / Liquidity Gap levels.
/// Replay may still build its prepared overlay objects — that is intentionally not
/// called here.  The live chart only paints projection records it receives.
/// </summary>
public static class LiquidityMssGapChartScript
{
    /// <summary>
    /// The script runs once as an immediately invoked function and reads the page's global chart
    /// and candlestickSeries. Times become pixels through timeToCoordinate. When that returns null,
    /// a binary search interpolates between the two surrounding candles, and times outside the data
    /// are extrapolated by barSpacing. For example, with the last candles at 1000 and 4600 seconds
    /// and barSpacing 6, a level at 11800 lands two intervals, or 12 pixels, right of the last
    /// candle. The candle array is cached per animation frame. Drawn x values are clamped between
    /// minus the pane width and twice it, so an 800-pixel pane draws from -800 to 1600.
    /// </summary>
    public const string Content = """
        // LMG_OVERLAY_BEGIN
        (() => {
            'use strict';

            window.BELVEMEX = window.BELVEMEX || {};

            const OBJECT_PREFIX = 'lmg-v1:';
            const objects = new Map();
            let currentProjection = null;
            let selectedLevelId = null;
            let subscribedChart = null;
            let activeContext = null;
            // Last level under the pointer, maintained by the crosshair handler
            // with pane-accurate coordinates from the chart itself. Used as the
            // reliable fallback for context-menu hit testing, where the host
            // only has container-relative coordinates.
            let hoveredLevelId = null;
            // تولتیپ سنجاق‌شده: با کلیک روی یک سطح، باکس ثابت و قابلِ اسکرول می‌شود (نه دنبالِ نشانگر).
            let tooltipPinned = false;
            // باکسِ توضیحاتِ روی چارت — پیش‌فرض **خاموش** (تصمیمِ استاد ۲۰۲۶-۰۷-۳۰).
            // انتخابِ سطح با کلیک مستقل از این است و همیشه کار می‌کند؛ فقط باکس گیت می‌شود.
            let showTooltip = false;

            // تیکِ مستقلِ هر تایم‌فریم (۲۰۲۶-۰۷-۲۵). جایگزینِ «فقط تایمِ جاریِ چارت» شد: سطحِ
            // روزانه باید روی چارتِ یک‌ساعته هم دیده شود. باکسِ مبدأ همچنان فقط روی تایمِ خودش
            // معنا دارد (روی تایمِ دیگر روی بار نمی‌نشیند) — خط اما همه‌جا درست است.
            let visibleTimeframes = { '1H': true, '4H': true, '1D': true, '1W': true };
            // سوییچ‌های نمایش (چک‌باکسِ پنل). خطِ نقدینگی پیش‌فرض روشن؛ باکسِ هَاشورخورده پیش‌فرض خاموش.
            // لمس‌شده‌ها پیش‌فرض خاموش ⇒ هر خطی که دیده می‌شود، نقدینگیِ فعال است.
            let showLines = true, showBoxes = false, showLabels = true, showMitigated = false;
            // زیگزاگِ خودِ LMG (تشخیصی): هر پیوتی که الگوریتم تأیید کرده، با تفکیکِ
            // «به خط رسید» از «رد شد» — تا «چرا اینجا خط نیست؟» با چشم جواب داشته باشد.
            let showOwnZigZag = false;

            // آیا این سطح با فیلترهای فعلی باید دیده شود؟
            function levelVisible(level) {
                const tf = level.sourceTimeframe;
                if (tf && visibleTimeframes[tf] === false) return false;
                if (!showMitigated && normalizedKind(level.status) === 'mitigated') return false;
                return true;
            }

            // «محوِ موقتِ همهٔ خطوط» (BELVEMEX-9) حالا LMG را هم می‌پوشاند (درخواست ۲۰۲۶-۰۷-۱۶):
            // true ⇒ رسم/هاور/کلیک/تولتیپ خاموش، بدونِ حذفِ دیتا — false همه را برمی‌گرداند.
            let overlayHidden = false;

            // Focus feedback: the just-focused level pulses for ~2s so the user
            // sees exactly where the viewport jumped.
            let flashLevelId = null;
            let flashTicksRemaining = 0;
            let flashTimer = null;

            function isFlashOn(levelId) {
                return flashLevelId === levelId && flashTicksRemaining % 2 === 0;
            }

            function startFlash(levelId) {
                flashLevelId = levelId;
                flashTicksRemaining = 7;
                if (flashTimer) clearInterval(flashTimer);
                flashTimer = setInterval(() => {
                    flashTicksRemaining -= 1;
                    if (flashTicksRemaining <= 0) {
                        clearInterval(flashTimer);
                        flashTimer = null;
                        flashLevelId = null;
                    }
                    objects.forEach(entry => entry.primitive.refresh());
                }, 320);
                objects.forEach(entry => entry.primitive.refresh());
            }

            const TF_SECONDS = { '1H': 3600, '4H': 14400, '1D': 86400, '1W': 604800 };

            function toEpoch(value) {
                if (typeof value === 'number' && Number.isFinite(value)) return value;
                if (typeof value !== 'string') return null;
                const millis = Date.parse(value);
                return Number.isFinite(millis) ? Math.floor(millis / 1000) : null;
            }

            // خط‌چینِ هر تایم‌فریم — تایمِ بالاتر، خط‌چینِ بلندتر (سبکِ مرجعِ دکتر).
            // منبعِ اصلی style.dashPattern از فکتوریِ C#؛ این نقشه فقط fallback است.
            const TF_DASH = { '1H': [3, 4], '4H': [7, 5], '1D': [13, 7], '1W': [20, 10] };

            function parseDash(pattern, timeframe) {
                if (typeof pattern === 'string' && pattern.trim() !== '') {
                    const parts = pattern.split(',')
                        .map(value => Number(value.trim()))
                        .filter(value => Number.isFinite(value) && value > 0);
                    if (parts.length >= 2) return parts;
                }
                return TF_DASH[timeframe] || [7, 5];
            }

            function asNumber(value) {
                if (value === null || value === undefined || value === '') return null;
                const result = Number(value);
                return Number.isFinite(result) ? result : null;
            }

            function normalizedKind(value) {
                return String(value || '').toLowerCase();
            }

            function visibleEpoch(value) {
                if (typeof value === 'number') return value;
                if (value && typeof value === 'object'
                    && Number.isInteger(value.year) && Number.isInteger(value.month) && Number.isInteger(value.day)) {
                    return Math.floor(Date.UTC(value.year, value.month - 1, value.day) / 1000);
                }
                return null;
            }

            // عرضِ ناحیهٔ کندل‌ها (بدونِ ستونِ قیمتِ سمت راست). تا ۲۰۲۶-۰۷-۲۸ اینجا
            // clientWidthِ کلِ کادر خوانده می‌شد که ستونِ قیمت را هم شامل می‌شود؛ همهٔ
            // اورله‌های دیگرِ برنامه عرضِ pane را می‌گیرند و LMG تنها استثنا بود.
            function paneWidth() {
                const scaleWidth = chart?.timeScale?.()?.width?.();
                if (Number.isFinite(scaleWidth) && scaleWidth > 0) return scaleWidth;
                const pane = chart?.paneSize?.();
                if (pane && Number.isFinite(pane.width) && pane.width > 0) return pane.width;
                return document.getElementById('chart-container')?.clientWidth || 0;
            }

            // کندل‌هایی که واقعاً روی چارت رسم شده‌اند — مرجعِ همهٔ برون‌یابی‌ها.
            // فقط از APIِ خودِ سری خوانده می‌شود؛ اورله عمداً به هیچ متغیرِ دامنه‌ایِ
            // صفحهٔ میزبان دست نمی‌زند (قاعدهٔ «بدونِ استنتاجِ دامنه» در تستِ پذیرش).
            //
            // ⚠️ series.data() در این نسخهٔ کتابخانه برای *هر* کندل یک آبجکتِ تازه می‌سازد.
            // این تابع هم در مسیرِ رسم است هم در مسیرِ هاور، یعنی ده‌ها بار در هر فریم صدا
            // می‌خورد. پس نتیجه را برای همان فریم کش می‌کنیم و فقط سه عددی که لازم داریم
            // (اولین زمان، آخرین زمان، فاصلهٔ کندل) را نگه می‌داریم — نه کلِ آرایه.
            let candleCacheToken = -1;
            let candleCache = null;

            function chartCandles() {
                // بدونِ rAF نمی‌توان «فریم» را تشخیص داد ⇒ کش نمی‌کنیم (درست ولی کندتر).
                if (framePacingAvailable && candleCacheToken === frameToken) return candleCache;
                candleCacheToken = frameToken;
                candleCache = null;
                try {
                    const data = candlestickSeries?.data?.();
                    if (Array.isArray(data) && data.length > 0) candleCache = data;
                } catch (error) { /* سری هنوز آماده نیست */ }
                return candleCache;
            }

            // توکنِ فریم: هر پینتِ مرورگر یک واحد جلو می‌رود. همهٔ پریمیتیوهای یک پینت
            // کشِ مشترک دارند و پینتِ بعدی دوباره از سری می‌خواند — پس داده هیچ‌وقت بیش از
            // یک فریم کهنه نمی‌ماند. اگر rAF نبود (تست/محیطِ بی‌سر) کش هر بار باطل می‌شود.
            let frameToken = 0;
            const framePacingAvailable = typeof requestAnimationFrame === 'function';
            if (framePacingAvailable) {
                const advanceFrame = () => { frameToken++; requestAnimationFrame(advanceFrame); };
                requestAnimationFrame(advanceFrame);
            }

            // سقفِ مختصاتِ برون‌یابی‌شده. بدونِ این، سطحی که مبدأش خیلی قدیمی‌تر از دادهٔ
            // چارت است می‌تواند به x = −۴۴۰۰۰ برسد و یک خطِ خط‌چینِ ده‌ها هزار پیکسلی در هر
            // فریم رسم شود (QA، ۲۰۲۶-۰۷-۲۸). کرانه‌گذاری جهت و ترتیب را حفظ می‌کند و فقط
            // طولِ بی‌فایدهٔ بیرونِ کادر را می‌بُرد.
            function clampToViewport(x, width) {
                const limit = Math.max(width, 1);
                return Math.max(-limit, Math.min(x, 2 * limit));
            }

            /**
             * زمان ⇒ پیکسل، وقتی timeToCoordinate جواب نمی‌دهد.
             *
             * timeToCoordinate فقط برای زمانِ *دقیقِ* یک کندلِ تایمِ جاریِ چارت جواب می‌دهد، پس
             * هر سطحِ تایمِ دیگری (مثلاً سطحِ ۴ساعته روی چارتِ هفتگی) از این مسیر رد می‌شود.
             * نسخهٔ قبلی اینجا زمان را خطی روی «کلِ عرضِ کادر» تقسیم می‌کرد؛ سه خطا داشت:
             *   ۱) getVisibleRange().to آخرینِ *کندل* است نه لبهٔ راستِ کادر (rightOffset فضای
             *      خالی می‌گذارد) ⇒ کشیدگیِ حدودِ ۳۸٪ عرضِ چارت، حتی بدونِ هیچ درگ.
             *   ۲) محورِ چارت بر اساسِ *شمارهٔ* کندل فاصله‌گذاری می‌شود نه زمان ⇒ هر گپ یا
             *      کندلِ جامانده خطا را بیشتر می‌کرد.
             *   ۳) عرض از clientWidth می‌آمد که ستونِ قیمت را هم دارد.
             * حالا بینِ دو کندلِ واقعیِ مجاور و روی *مختصاتِ واقعیِ خودشان* درون‌یابی می‌کنیم،
             * و بیرونِ بازه با barSpacing برون‌یابی می‌کنیم — همان الگویی که بقیهٔ اورله‌های
             * برنامه دارند. نتیجه با پن و زوم دقیقاً همراهِ کندل‌ها حرکت می‌کند.
             */
            function extrapolateX(epoch, timeScale) {
                const data = chartCandles();
                if (!data || data.length === 0) return null;

                const firstTime = data[0].time;
                const lastTime = data[data.length - 1].time;

                if (epoch >= firstTime && epoch <= lastTime) {
                    // جست‌وجوی دودویی برای آخرین کندلی که زمانش <= epoch است.
                    let low = 0;
                    let high = data.length - 1;
                    while (low < high) {
                        const mid = (low + high + 1) >> 1;
                        if (data[mid].time <= epoch) low = mid; else high = mid - 1;
                    }
                    const leftX = timeScale.timeToCoordinate(data[low].time);
                    if (leftX === null) return null;
                    if (low >= data.length - 1) return leftX;
                    const rightX = timeScale.timeToCoordinate(data[low + 1].time);
                    if (rightX === null) return leftX;
                    const span = data[low + 1].time - data[low].time;
                    if (!(span > 0)) return leftX;
                    return leftX + (((epoch - data[low].time) / span) * (rightX - leftX));
                }

                // بیرونِ بازهٔ داده: با فاصلهٔ پیکسلیِ کندل‌ها برون‌یابی کن.
                const barSpacing = timeScale.options?.()?.barSpacing || 6;
                if (data.length < 2) return null;

                if (epoch > lastTime) {
                    // سمتِ راست با فاصلهٔ *دو کندلِ آخر* مقیاس می‌شود.
                    const interval = data[data.length - 1].time - data[data.length - 2].time;
                    if (!(interval > 0)) return null;
                    const anchor = timeScale.timeToCoordinate(lastTime);
                    if (anchor === null) return null;
                    return anchor + (((epoch - lastTime) / interval) * barSpacing);
                }
                // سمتِ چپ با فاصلهٔ *دو کندلِ اول*. قبلاً اینجا هم از فاصلهٔ دو کندلِ آخر
                // استفاده می‌شد؛ یک گپ در انتهای سری کلِ ناحیهٔ سمتِ چپ را مچاله می‌کرد.
                const interval = data[1].time - data[0].time;
                if (!(interval > 0)) return null;
                const anchor = timeScale.timeToCoordinate(firstTime);
                if (anchor === null) return null;
                return anchor - (((firstTime - epoch) / interval) * barSpacing);
            }

            function chartX(epoch, allowLeftEdge = true) {
                if (!chart || epoch === null) return null;
                const timeScale = chart.timeScale();
                const direct = timeScale.timeToCoordinate(epoch);
                if (direct !== null) return direct;

                const extrapolated = extrapolateX(epoch, timeScale);
                if (extrapolated !== null && Number.isFinite(extrapolated)) return extrapolated;

                // آخرین چاره: هیچ کندلِ مرجعی نداریم. سطحِ قدیمی‌تر از دادهٔ چارت را از لبهٔ
                // چپ شروع کن (خط زنده است و باید دیده شود)، و آیندهٔ نامعلوم را نکش.
                const data = chartCandles();
                if (data && data.length > 0 && epoch < data[0].time) return allowLeftEdge ? 0 : null;
                return null;
            }

            // انتهای خطِ سطحِ فعال: وسطِ فضای خالیِ بعد از آخرین کندل (درخواستِ دکتر
            // ۲۰۲۶-۰۷-۲۶: «تا ته چارت نه، تا همان وسطِ خالی»). لنگر روی *آخرین کندلِ داده*
            // است نه آخرین کندلِ *دیده‌شده*؛ قبلاً getVisibleRange().to بود که با هر پن عوض
            // می‌شد و انتهای خط روی فضای خالی «شنا» می‌کرد.
            function activeLineEndX(width) {
                const timeScale = chart?.timeScale?.();
                const data = chartCandles();
                if (!timeScale || !data || data.length === 0) return width;
                const lastBarX = timeScale.timeToCoordinate(data[data.length - 1].time);
                if (lastBarX === null || !Number.isFinite(lastBarX)) return width;
                // آخرین کندل از کادر بیرون رفته (پن به راست) ⇒ خط کلِ نمای فعلی را بپوشاند.
                if (lastBarX <= 0 || lastBarX >= width) return width;
                return lastBarX + ((width - lastBarX) * 0.5);
            }

            function objectId(level, kind) {
                return `${OBJECT_PREFIX}level:${level.levelId}:${kind}`;
            }

            function levelSignature(level, kind) {
                return JSON.stringify({ kind, level });
            }

            function detach(entry) {
                if (!entry || !candlestickSeries) return;
                try {
                    candlestickSeries.detachPrimitive(entry.primitive);
                } catch (error) {
                    console.warn('[LiquidityMssGap] detach failed:', error.message);
                }
            }

            // تولتیپِ دوبخشیِ خوانا: بالا = روایتِ فارسیِ RTL؛ پایین = فیلدهای فنیِ انگلیسیِ LTR.
            // با کانتینرِ اسکرول‌دار و عرضِ بزرگ‌تر تا حتی متنِ بلند هم مرتب دیده شود.
            function ensureTooltip() {
                let tooltip = document.getElementById('lmg-v1-tooltip');
                if (tooltip) return tooltip;

                // کانتینر: باکسِ بیرونی (گردی گوشه‌ها + سایه). اسکرول روی wrapperِ داخلی است تا
                // دکمهٔ بستن هنگام اسکرول ثابت بماند.
                tooltip = document.createElement('div');
                tooltip.id = 'lmg-v1-tooltip';
                tooltip.style.cssText = [
                    'display:none', 'position:absolute', 'z-index:1400', 'pointer-events:none',
                    'width:560px', 'max-width:94vw', 'box-sizing:border-box', 'overflow:hidden',
                    'background:rgba(17,21,28,.975)', 'color:#eceff4', 'border:1px solid #46586a',
                    'border-radius:9px', 'box-shadow:0 8px 28px rgba(0,0,0,.45)'
                ].join(';');

                // دکمهٔ بستن (فقط حالتِ سنجاق‌شده). گوشهٔ چپ‌بالا، ثابت.
                const close = document.createElement('div');
                close.id = 'lmg-v1-tip-close';
                close.textContent = '✕';
                close.title = 'بستن';
                close.style.cssText = [
                    'display:none', 'position:absolute', 'top:6px', 'left:8px', 'z-index:3',
                    'width:22px', 'height:22px', 'line-height:22px', 'text-align:center', 'cursor:pointer',
                    'border-radius:5px', 'color:#cdd7e2', 'background:rgba(255,255,255,.08)', 'font-size:13px'
                ].join(';');
                close.addEventListener('click', function (e) { e.stopPropagation(); unpinTooltip(); });

                // wrapperِ اسکرول‌دار.
                const scroll = document.createElement('div');
                scroll.id = 'lmg-v1-tip-scroll';
                scroll.style.cssText = ['max-height:74vh', 'overflow-y:auto', 'overflow-x:hidden'].join(';');

                // بخشِ بالا — فارسی، کاملاً RTL و راست‌چین.
                const fa = document.createElement('div');
                fa.id = 'lmg-v1-tip-fa';
                fa.style.cssText = [
                    'direction:rtl', 'text-align:right', 'white-space:pre-line', 'overflow-wrap:break-word',
                    'padding:12px 14px 10px', 'font:14.5px/1.95 "Vazir","Vazirmatn",Tahoma,sans-serif'
                ].join(';');

                // بخشِ پایین — انگلیسیِ فنی، کاملاً LTR و چپ‌چین.
                const en = document.createElement('div');
                en.id = 'lmg-v1-tip-en';
                en.style.cssText = [
                    'direction:ltr', 'text-align:left', 'white-space:pre-line', 'overflow-wrap:break-word',
                    'padding:9px 14px 12px', 'border-top:1px solid rgba(255,255,255,.13)',
                    'color:#aebccb', 'font:13px/1.8 "Vazir","Vazirmatn",Consolas,monospace'
                ].join(';');

                scroll.appendChild(fa);
                scroll.appendChild(en);
                tooltip.appendChild(close);
                tooltip.appendChild(scroll);
                document.getElementById('chart-container')?.appendChild(tooltip);
                return tooltip;
            }

            // پرکردنِ دو بخشِ تولتیپ از یک سطح.
            function fillTooltip(level) {
                const faText = tooltipFa(level);
                const enText = tooltipEn(level);
                const faEl = document.getElementById('lmg-v1-tip-fa');
                const enEl = document.getElementById('lmg-v1-tip-en');
                if (faEl) { faEl.textContent = faText; faEl.style.display = faText ? 'block' : 'none'; }
                if (enEl) { enEl.textContent = enText; enEl.style.display = enText ? 'block' : 'none'; }
            }

            // موقعیت‌دهیِ هوشمند: اگر باکس از لبه‌ها بیرون بزند، سمتِ دیگر/بالاتر بنشیند.
            function positionTooltip(px, py) {
                const tooltip = document.getElementById('lmg-v1-tooltip');
                if (!tooltip) return;
                const cont = document.getElementById('chart-container');
                const cw = cont?.clientWidth || 0, ch = cont?.clientHeight || 0;
                const tw = tooltip.offsetWidth, th = tooltip.offsetHeight;
                let x = px + 16, y = py + 16;
                if (cw && x + tw > cw - 8) x = px - tw - 16;
                if (ch && y + th > ch - 8) y = ch - th - 8;
                tooltip.style.left = `${Math.max(8, x)}px`;
                tooltip.style.top = `${Math.max(8, y)}px`;
            }

            // سنجاق‌کردنِ تولتیپ روی یک سطح (کلیک): ثابت، قابلِ اسکرول، با دکمهٔ بستن.
            function pinTooltip(level, px, py) {
                const tooltip = ensureTooltip();
                fillTooltip(level);
                tooltipPinned = true;
                tooltip.style.pointerEvents = 'auto';
                const closeBtn = document.getElementById('lmg-v1-tip-close');
                if (closeBtn) closeBtn.style.display = 'block';
                const scroll = document.getElementById('lmg-v1-tip-scroll');
                if (scroll) scroll.scrollTop = 0;
                tooltip.style.display = 'block';
                positionTooltip(px, py);
            }

            function unpinTooltip() {
                tooltipPinned = false;
                const tooltip = document.getElementById('lmg-v1-tooltip');
                if (tooltip) { tooltip.style.pointerEvents = 'none'; tooltip.style.display = 'none'; }
                const closeBtn = document.getElementById('lmg-v1-tip-close');
                if (closeBtn) closeBtn.style.display = 'none';
            }

            // بخشِ فارسیِ روایت (بالا). کانتینرِ direction:rtl خودش راست‌چین می‌کند.
            function tooltipFa(level) {
                if (level.tooltip && typeof level.tooltip.narrativeFa === 'string') return level.tooltip.narrativeFa;
                return '';
            }

            // بخشِ فنیِ انگلیسی (پایین) — کامل LTR.
            function tooltipEn(level) {
                if (typeof level.tooltip === 'string') return level.tooltip;
                if (level.tooltip && typeof level.tooltip.text === 'string') return level.tooltip.text;
                if (!level.tooltip) return '';
                return [
                    level.tooltip.title,
                    level.tooltip.sourceTimeframeText,
                    level.tooltip.pivotTimeText,
                    level.tooltip.confirmationTimeText,
                    level.tooltip.firstCloseText,
                    level.tooltip.secondCloseText,
                    level.tooltip.stateText,
                    level.tooltip.algorithmVersionText,
                    level.tooltip.mitigationTimeText,
                    level.tooltip.mssConfirmationText,
                    level.tooltip.gapDetectionText
                ].filter(Boolean).join('\n');
            }

            function geometryCoordinates(level) {
                if (!chart || !candlestickSeries || !level.geometry) return null;
                const geometry = level.geometry;
                const kind = normalizedKind(geometry.kind);

                if (kind === 'horizontal') {
                    const y = candlestickSeries.priceToCoordinate(asNumber(geometry.price));
                    const width = paneWidth();
                    if (y === null || width <= 0) return null;

                    if (normalizedKind(level.status) === 'mitigated') {
                        // خطِ mitigated از «مبدأ» (کندل‌های مادر) تا دقیقاً «محلِ تاچ» کشیده می‌شود —
                        // نه بیشتر و نه شناور وسط (درخواستِ استاد). تاریخی است پس بعد از تاچ ادامه ندارد
                        // (برخلافِ سطحِ فعال که تا لبهٔ راست می‌رود).
                        const startTime = toEpoch(geometry.startTimeUtc || level.originBox?.startTimeUtc || level.pivotTimeUtc);
                        const sweepTime = toEpoch(level.mitigatedAtUtc || level.originBox?.endTimeUtc || level.pivotTimeUtc);
                        let x1 = chartX(startTime, true);
                        let sx = chartX(sweepTime, true);
                        if (x1 === null) x1 = 0;      // مبدأ خارجِ کادر از چپ ⇒ از لبهٔ چپ
                        if (sx === null) sx = width;  // لمس خارجِ کادر از راست ⇒ تا لبهٔ راست
                        return { x1, y1: y, x2: Math.max(sx, x1 + 2), y2: y };
                    }

                    // سطحِ فعال هنوز به قیمتِ زنده مربوط است ⇒ به سمتِ راست ادامه می‌یابد،
                    // ولی نه تا انتها: فقط تا میانهٔ فضای خالیِ بعد از آخرین کندل.
                    // مبدأِ خارج از کادر از چپ ⇒ از لبهٔ چپ شروع کن، نه اینکه خط را حذف کنی.
                    // با پنجرهٔ ۲ سالهٔ روزانه این حالت مدام پیش می‌آید و قبلاً سطحِ فعالِ قدیمی
                    // بی‌صدا ناپدید می‌شد.
                    const startTime = toEpoch(geometry.startTimeUtc || level.originBox?.startTimeUtc || level.pivotTimeUtc);
                    let x1 = chartX(startTime, true);
                    if (x1 === null) x1 = 0;
                    return { x1, y1: y, x2: activeLineEndX(width), y2: y };
                }

                if (kind === 'segment') {
                    const t1 = toEpoch(geometry.t1Utc || geometry.t1);
                    const t2 = toEpoch(geometry.t2Utc || geometry.t2);
                    const x1 = chartX(t1, true);
                    let x2 = chartX(t2, true);
                    const y1 = candlestickSeries.priceToCoordinate(asNumber(geometry.p1));
                    let y2 = candlestickSeries.priceToCoordinate(asNumber(geometry.p2));
                    if (x1 === null || x2 === null || y1 === null || y2 === null) return null;
                    if (normalizedKind(geometry.extensionMode).includes('right')) {
                        const width = paneWidth() || x2;
                        if (x2 !== x1) y2 = y1 + ((y2 - y1) / (x2 - x1)) * (width - x1);
                        x2 = width;
                    }
                    return { x1, y1, x2, y2 };
                }

                return null;
            }

            function originCoordinates(level) {
                if (!chart || !candlestickSeries || !level.originBox) return null;
                const box = level.originBox;
                const start = toEpoch(box.startTimeUtc || box.start);
                const end = toEpoch(box.endTimeUtc || box.end);
                const range = chart.timeScale().getVisibleRange?.();
                const visibleFrom = visibleEpoch(range?.from);
                if (visibleFrom !== null && end !== null && end < visibleFrom) return null;
                const x1 = chartX(start, false);
                const x2 = chartX(end, false);
                const y1 = candlestickSeries.priceToCoordinate(asNumber(box.topPrice ?? box.top));
                const y2 = candlestickSeries.priceToCoordinate(asNumber(box.bottomPrice ?? box.bottom));
                if (x1 === null || x2 === null || y1 === null || y2 === null) return null;
                return { x1: Math.min(x1, x2), x2: Math.max(x1, x2), y1: Math.min(y1, y2), y2: Math.max(y1, y2) };
            }

            function pointToSegmentDistance(px, py, x1, y1, x2, y2) {
                const dx = x2 - x1;
                const dy = y2 - y1;
                if (dx === 0 && dy === 0) return Math.hypot(px - x1, py - y1);
                const t = Math.max(0, Math.min(1, ((px - x1) * dx + (py - y1) * dy) / (dx * dx + dy * dy)));
                return Math.hypot(px - (x1 + t * dx), py - (y1 + t * dy));
            }

            class LiquidityMssGapPrimitive {
                constructor(level, kind) {
                    this.level = level;
                    this.kind = kind;
                    this.chart = null;
                    this.series = null;
                    this.requestUpdate = null;
                    this.views = [new LiquidityMssGapPaneView(this)];
                }

                attached(param) {
                    this.chart = param.chart;
                    this.series = param.series;
                    this.requestUpdate = param.requestUpdate;
                }

                detached() {
                    this.chart = null;
                    this.series = null;
                    this.requestUpdate = null;
                }

                paneViews() { return this.views; }
                // LMG is presentation-only and must never move the host chart's price scale.
                autoscaleInfo() { return null; }
                updateAllViews() { this.views.forEach(view => view.update()); }
                refresh() { this.requestUpdate?.(); }

                hitDistance(x, y) {
                    if (this.kind === 'line') {
                        const c = geometryCoordinates(this.level);
                        return c ? pointToSegmentDistance(x, y, c.x1, c.y1, c.x2, c.y2) : Number.POSITIVE_INFINITY;
                    }
                    const c = originCoordinates(this.level);
                    if (!c) return Number.POSITIVE_INFINITY;
                    return x >= c.x1 - 5 && x <= c.x2 + 5 && y >= c.y1 - 5 && y <= c.y2 + 5 ? 0 : Number.POSITIVE_INFINITY;
                }
            }

            class LiquidityMssGapPaneView {
                constructor(primitive) {
                    this.primitive = primitive;
                    this.rendererInstance = new LiquidityMssGapRenderer(primitive);
                }
                zOrder() { return 'normal'; }
                renderer() { return this.rendererInstance; }
                update() {}
            }

            class LiquidityMssGapRenderer {
                constructor(primitive) { this.primitive = primitive; }

                rgba(color, opacity) {
                    if (!color || !/^#[0-9a-f]{6}$/i.test(color)) return color || '#607d8b';
                    const value = color.substring(1);
                    return `rgba(${parseInt(value.substring(0, 2), 16)},${parseInt(value.substring(2, 4), 16)},${parseInt(value.substring(4, 6), 16)},${opacity})`;
                }

                // لایهٔ تشخیصیِ پیوت‌ها: یک پریمیتیوِ واحد که همهٔ پیوت‌های زیگزاگِ خودِ LMG را
                // می‌کشد. توپُر = این پیوت به خطِ نقدینگی رسید؛ حلقهٔ توخالیِ کهربایی = زیگزاگ
                // دیدش ولی قاعدهٔ بعدی (رنگِ جفت‌کندلِ مادر) ردش کرد.
                // نشانگرِ لبه‌ای (تصمیمِ استاد ۲۰۲۶-۰۸-۰۶، از یادداشتِ دومِ ناظر): autoscale عمداً
                // فقط با کندل‌ها مقیاس می‌گیرد (autoscaleInfo=null تا سطحِ دور کندل‌ها را له نکند)؛
                // هزینه‌اش این بود که سطحِ فعالِ کمی بیرون از کادر نامرئی می‌شد و «لیستِ پر، چارتِ
                // خالی» تناقض می‌ساخت (ویدئوی 4H: هر ۴ سطح فقط چند صد دلار بیرونِ دید بودند).
                // این بج شکاف را پر می‌کند: شمارِ سطوحِ فعالِ قابل‌نمایش که بالا/پایینِ کادرند.
                // فقط Opacity/رسمِ روی canvas است — چیدمانِ میزبان هیچ تکانی نمی‌خورد.
                drawEdgeBadges(target) {
                    if (!showLines) return;
                    const levels = currentProjection?.levels;
                    const hasLevels = Array.isArray(levels) && levels.length > 0;
                    if (!hasLevels) return;

                    target.useBitmapCoordinateSpace(scope => {
                        const hx = scope.horizontalPixelRatio || 1;
                        const vy = scope.verticalPixelRatio || 1;
                        const paneH = scope.bitmapSize.height / vy;
                        if (!(paneH > 0)) return;

                        let above = 0, below = 0;
                        const countPrice = price => {
                            if (price === null) return;
                            const y = candlestickSeries.priceToCoordinate(price);
                            if (y === null) return;
                            if (y < 0) above++;
                            else if (y > paneH) below++;
                        };
                        for (const level of levels) {
                            if (!levelVisible(level)) continue;
                            // فقط فعال‌ها: mitigated تاریخی است و بیرون بودنش «اطلاعِ فوری» نیست.
                            if (normalizedKind(level.status) === 'mitigated') continue;
                            countPrice(asNumber(level.geometry?.price));
                        }
                        if (above === 0 && below === 0) return;

                        const ctx = scope.context;
                        ctx.save();
                        ctx.font = `bold ${10.5 * vy}px "Vazirmatn","Vazir","Segoe UI",Tahoma`;
                        ctx.textBaseline = 'middle';
                        ctx.textAlign = 'right';
                        const drawBadge = (text, atTop) => {
                            const textWidth = ctx.measureText(text).width;
                            const padX = 8 * hx;
                            const h = 18 * vy;
                            const w = textWidth + (2 * padX);
                            const x = scope.bitmapSize.width - w - (8 * hx);
                            const y = atTop ? 6 * vy : scope.bitmapSize.height - h - (6 * vy);
                            ctx.fillStyle = 'rgba(17,21,28,.85)';
                            ctx.fillRect(x, y, w, h);
                            ctx.strokeStyle = 'rgba(255,213,79,.55)';
                            ctx.lineWidth = Math.max(1, hx);
                            ctx.strokeRect(x, y, w, h);
                            ctx.fillStyle = '#FFD54F';
                            ctx.fillText(text, x + w - padX, y + (h / 2));
                        };
                        if (above > 0) drawBadge(`▲ ${above} سطح فعال بالاتر`, true);
                        if (below > 0) drawBadge(`▼ ${below} سطح فعال پایین‌تر`, false);
                        ctx.restore();
                    });
                }

                drawPivots(target) {
                    if (!showOwnZigZag) return;
                    const pivots = currentProjection?.pivots;
                    if (!Array.isArray(pivots) || pivots.length === 0) return;

                    target.useBitmapCoordinateSpace(scope => {
                        const ctx = scope.context;
                        const hx = scope.horizontalPixelRatio;
                        const vy = scope.verticalPixelRatio;
                        ctx.save();
                        for (const pivot of pivots) {
                            if (visibleTimeframes[pivot.timeframe] === false) continue;
                            const x = chartX(toEpoch(pivot.pivotTimeUtc), true);
                            const y = candlestickSeries.priceToCoordinate(asNumber(pivot.price));
                            if (x === null || y === null) continue;
                            const isHigh = normalizedKind(pivot.pivotType) === 'high';
                            const radius = 3.5 * Math.max(hx, vy);

                            // پیوتِ «در انتظار» (۲۰۲۶-۰۸-۰۶): آخرین پیوتِ سری که هنوز قطعی نشده
                            // و با چرخشِ بعدی ممکن است جابه‌جا شود. عمداً هیچ سطحی نمی‌سازد، پس
                            // با مربعِ خط‌چینِ آبی کشیده می‌شود تا با حلقهٔ کهربایی («زیگزاگ دید
                            // ولی قاعدهٔ رنگ ردش کرد») اشتباه نشود.
                            if (pivot.isPending) {
                                const s = radius * 1.15;
                                ctx.save();
                                ctx.setLineDash([2 * hx, 2 * hx]);
                                ctx.strokeStyle = isHigh ? '#1565C0' : '#00838F';
                                ctx.lineWidth = Math.max(1.2, 1.6 * Math.max(hx, vy));
                                ctx.strokeRect(
                                    Math.round((x * hx) - s), Math.round((y * vy) - s),
                                    Math.round(2 * s), Math.round(2 * s));
                                ctx.restore();
                                continue;
                            }

                            ctx.beginPath();
                            ctx.arc(Math.round(x * hx), Math.round(y * vy), radius, 0, Math.PI * 2);
                            if (pivot.producedLevel) {
                                // هم‌زبان با خطوط: سقف=قرمز، کف=سبز.
                                ctx.fillStyle = isHigh ? '#C62828' : '#2E7D32';
                                ctx.fill();
                            } else {
                                ctx.strokeStyle = '#FFB300';
                                ctx.lineWidth = Math.max(1.2, 1.4 * Math.max(hx, vy));
                                ctx.stroke();
                            }
                        }
                        ctx.restore();
                    });
                }

                draw(target) {
                    if (overlayHidden) return; // «محوِ خطوط» — رسم LMG موقتاً خاموش
                    const primitive = this.primitive;
                    if (!primitive.chart || !primitive.series) return;
                    if (primitive.kind === 'edges') { this.drawEdgeBadges(target); return; }
                    if (primitive.kind === 'pivots') { this.drawPivots(target); return; }
                    const level = primitive.level;
                    if (!level) return;
                    if (!levelVisible(level)) return;                     // فیلترِ تایم‌فریم/لمس‌شده
                    if (primitive.kind === 'line' && !showLines) return;  // چک‌باکسِ خط
                    if (primitive.kind !== 'line' && !showBoxes) return;  // چک‌باکسِ باکسِ مبدأ

                    target.useBitmapCoordinateSpace(scope => {
                        const ctx = scope.context;
                        const hx = scope.horizontalPixelRatio;
                        const vy = scope.verticalPixelRatio;
                        const selected = selectedLevelId === level.levelId;
                        const flashing = isFlashOn(level.levelId);

                        if (primitive.kind === 'line') {
                            const c = geometryCoordinates(level);
                            if (!c) return;
                            const paneW = scope.bitmapSize.width / (hx || 1);
                            const mitigated = normalizedKind(level.status) === 'mitigated';
                            // سبکِ مرجع (۲۰۲۶-۰۷-۲۵): قطر و طولِ خط‌چین و شدتِ رنگ از تایم‌فریم
                            // می‌آید — تایمِ بالاتر قطورتر و با خط‌چینِ بلندتر. فکتوریِ C# این را در
                            // style.lineWidth / style.dashPattern می‌گذارد؛ اینجا فقط رسم می‌شود و
                            // هیچ clampی نداریم که تفاوتِ تایم‌ها را از بین ببرد.
                            const dash = parseDash(level.style?.dashPattern, level.sourceTimeframe);
                            const lineColor = level.style?.lineColor || (mitigated ? '#FB8C00' : '#8E24AA');
                            const baseWidth = Math.max(1, asNumber(level.style?.lineWidth) || 2) * Math.max(hx, vy);
                            ctx.save();
                            ctx.lineCap = 'butt';                           // انتهای تخت = خط‌چینِ تمیز و کوتاه
                            // لمس‌شده کم‌رنگ‌تر است: خط تا محلِ تاچ کوتاه می‌شود و بصری هم عقب می‌نشیند.
                            ctx.globalAlpha = mitigated ? 0.55 : 1;
                            ctx.setLineDash(dash.map(value => value * hx));
                            ctx.strokeStyle = (selected || flashing) ? '#FFD600' : lineColor;
                            ctx.lineWidth = baseWidth + (flashing ? 5 : selected ? 2 : 0) * Math.max(hx, vy);
                            // کرانه‌گذاری فقط در لحظهٔ رسم: هندسه باید حقیقی بماند چون هیت‌تست
                            // رویش حساب می‌کند، ولی کشیدنِ ده‌ها هزار پیکسل خط‌چینِ بیرونِ کادر
                            // در هر فریم بی‌فایده و گران است (QA، ۲۰۲۶-۰۷-۲۸).
                            const drawX1 = clampToViewport(c.x1, paneW);
                            const drawX2 = clampToViewport(c.x2, paneW);
                            ctx.beginPath();
                            ctx.moveTo(Math.round(drawX1 * hx), Math.round(c.y1 * vy));
                            ctx.lineTo(Math.round(drawX2 * hx), Math.round(c.y2 * vy));
                            ctx.stroke();

                            // لیبلِ ریز، تهِ سمتِ راستِ خط — فقط مخففِ تایم‌فریم ('1H'/'4H'/'D'/'W').
                            // دکتر: «بیشتر دکوریه» ⇒ بدونِ کادر، بدونِ متنِ اضافه، خیلی کوچک.
                            const label = level.style?.lineLabel
                                || level.style?.sourceTimeframeLabel
                                || level.sourceTimeframe
                                || '';
                            if (showLabels && label) {
                                ctx.setLineDash([]);
                                ctx.globalAlpha = mitigated ? 0.6 : 0.95;
                                ctx.font = `${9 * vy}px Segoe UI`;
                                ctx.textAlign = 'left';
                                ctx.textBaseline = 'alphabetic';
                                const textWidth = ctx.measureText(label).width;
                                const rightEdge = Math.max(c.x1, c.x2) * hx;
                                // اگر خط تا لبهٔ راست رفته، لیبل کمی داخل‌تر می‌آید تا بریده نشود.
                                const textX = Math.round(Math.min(rightEdge + 4 * hx, scope.bitmapSize.width - textWidth - 2 * hx));
                                const textY = Math.round((c.y1 * vy) - 3 * vy);
                                ctx.fillStyle = selected ? '#FFD600' : lineColor;
                                ctx.fillText(label, textX, textY);
                            }
                            ctx.restore();
                            return;
                        }

                        const c = originCoordinates(level);
                        if (!c) return;
                        const color = level.originBox.fillColor || level.originBox.color;
                        ctx.save();
                        ctx.fillStyle = this.rgba(color, flashing ? 0.45 : selected ? 0.30 : 0.18);
                        ctx.strokeStyle = flashing ? '#FFD600' : color;
                        ctx.lineWidth = (flashing ? 3 : selected ? 2 : 1) * Math.max(hx, vy);
                        const x = Math.round(c.x1 * hx);
                        const y = Math.round(c.y1 * vy);
                        const width = Math.max(1, Math.round((c.x2 - c.x1) * hx));
                        const height = Math.max(1, Math.round((c.y2 - c.y1) * vy));
                        ctx.fillRect(x, y, width, height);
                        ctx.strokeRect(x, y, width, height);

                        // Diagonal hatch + explicit LMG badge prevents confusion with OB/FVG rectangles.
                        ctx.save();
                        ctx.beginPath();
                        ctx.rect(x, y, width, height);
                        ctx.clip();
                        ctx.globalAlpha = selected ? 0.72 : 0.48;
                        ctx.lineWidth = Math.max(1, hx);
                        for (let offset = -height; offset < width + height; offset += 12 * hx) {
                            ctx.beginPath();
                            ctx.moveTo(x + offset, y + height);
                            ctx.lineTo(x + offset + height, y);
                            ctx.stroke();
                        }
                        ctx.restore();

                        const badge = level.originBox.label
                            || `LMG ${normalizedKind(level.pivotType) === 'high' ? 'HIGH' : 'LOW'}`;
                        ctx.font = `bold ${10 * vy}px Segoe UI`;
                        const badgeWidth = ctx.measureText(badge).width;
                        ctx.fillStyle = 'rgba(0,0,0,.82)';
                        ctx.fillRect(x + 3 * hx, y + 3 * vy, badgeWidth + 8 * hx, 16 * vy);
                        ctx.fillStyle = color || '#FFFFFF';
                        ctx.fillText(badge, x + 7 * hx, y + 14 * vy);
                        ctx.restore();
                    });
                }
            }

            function closestLevel(point, maxDistance = 9) {
                if (overlayHidden) return null; // باکس محو‌شده نباید هاور/کلیک بگیرد
                let closest = null;
                let distance = maxDistance;
                for (const entry of objects.values()) {
                    if (!entry.level) continue;                                     // لایهٔ پیوت‌ها هیت‌تست ندارد
                    if (!levelVisible(entry.level)) continue;                       // سطحِ فیلترشده
                    if (entry.primitive.kind === 'line' && !showLines) continue;    // خطِ خاموش
                    if (entry.primitive.kind !== 'line' && !showBoxes) continue;    // باکسِ خاموش
                    const candidate = entry.primitive.hitDistance(point.x, point.y);
                    if (candidate <= distance) {
                        closest = entry.level;
                        distance = candidate;
                    }
                }
                return closest;
            }

            function ensureInteractionHandlers() {
                if (!chart || subscribedChart === chart) return;
                subscribedChart = chart;

                chart.subscribeClick(param => {
                    if (!param?.point) return;
                    const level = closestLevel(param.point);
                    if (!level) { unpinTooltip(); return; } // کلیک روی خالی = برداشتنِ سنجاق
                    select(level.levelId);
                    if (showTooltip)
                        pinTooltip(level, param.point.x, param.point.y); // سنجاقِ باکسِ قابلِ اسکرول
                    window.chrome?.webview?.postMessage(JSON.stringify({
                        type: 'liquidityMssGapSelected',
                        levelId: level.levelId,
                        scenarioId: level.scenarioId || null
                    }));
                });

                chart.subscribeCrosshairMove(param => {
                    if (tooltipPinned) return; // سنجاق‌شده: با حرکتِ نشانگر تکان نخورد
                    // خاموش: hoveredLevelId باید همچنان نگه‌داری شود (منوی راست‌کلیکِ میزبان به آن
                    // تکیه می‌کند) ولی هیچ باکسی ساخته یا نشان داده نمی‌شود.
                    if (!showTooltip) {
                        hoveredLevelId = param?.point ? (closestLevel(param.point)?.levelId ?? null) : null;
                        return;
                    }
                    const tooltip = ensureTooltip();
                    if (!param?.point) {
                        hoveredLevelId = null;
                        tooltip.style.display = 'none';
                        return;
                    }
                    const level = closestLevel(param.point);
                    hoveredLevelId = level ? level.levelId : null;
                    if (!level) {
                        tooltip.style.display = 'none';
                        return;
                    }
                    fillTooltip(level);
                    const scroll = document.getElementById('lmg-v1-tip-scroll');
                    if (scroll) scroll.scrollTop = 0;
                    tooltip.style.pointerEvents = 'none'; // حالتِ hover: تعامل‌ناپذیر و دنبالِ نشانگر
                    tooltip.style.display = 'block';
                    positionTooltip(param.point.x, param.point.y);
                });
            }

            function validateProjection(projection) {
                if (!projection || projection.contractVersion !== 'liquidity-replay-projection/v1') return 'unsupported contractVersion';
                if (!Array.isArray(projection.levels)) return 'levels must be an array';
                const ids = new Set();
                for (const level of projection.levels) {
                    if (!level?.levelId || ids.has(level.levelId)) return 'levelId must be non-empty and unique';
                    ids.add(level.levelId);
                    if (!level.geometry || !level.originBox || !level.style || !level.tooltip)
                        return `level ${level.levelId} is not presentation-ready`;
                    if (!level.style.lineColor || !level.originBox.fillColor)
                        return `level ${level.levelId} has incomplete presentation colors`;
                }
                return null;
            }

            function render(projection, chartRevision) {
                const error = validateProjection(projection);
                const contextError = activeContext && (
                    projection?.exchange !== activeContext.exchange
                    || projection?.marketType !== activeContext.marketType
                    || projection?.symbol !== activeContext.symbol
                    || !Number.isFinite(Number(chartRevision))
                    || Number(chartRevision) !== activeContext.revision)
                    ? 'projection context does not match active chart context'
                    : null;
                if (error || contextError || !chart || !candlestickSeries) {
                    console.error('[LiquidityMssGap] render rejected:', error || contextError || 'chart is not initialized');
                    clear();
                    return false;
                }

                const desired = new Map();
                projection.levels.forEach(level => {
                    ['line', 'origin'].forEach(kind => {
                        const id = objectId(level, kind);
                        desired.set(id, { id, level, kind, signature: levelSignature(level, kind) });
                    });
                });
                // یک پریمیتیوِ واحد برای کلِ لایهٔ پیوت‌ها (level ندارد). امضا فقط به تعدادِ
                // پیوت‌ها وابسته است تا تیکِ روشن/خاموش باعثِ attach/detach بی‌جهت نشود.
                const pivotCount = Array.isArray(projection.pivots) ? projection.pivots.length : 0;
                desired.set(`${OBJECT_PREFIX}pivots`, {
                    id: `${OBJECT_PREFIX}pivots`,
                    level: null,
                    kind: 'pivots',
                    signature: `pivots:${pivotCount}`
                });
                // بجِ لبه‌ایِ سطوحِ بیرون از دید — singleton؛ داده را هر فریم از currentProjection
                // می‌خواند پس امضایش ثابت است و هرگز detach/attach بی‌جهت نمی‌سازد.
                desired.set(`${OBJECT_PREFIX}edges`, {
                    id: `${OBJECT_PREFIX}edges`,
                    level: null,
                    kind: 'edges',
                    signature: 'edges'
                });
                // v3: لایهٔ «آخرین سقف/کف» حذف شد — جفت‌ها حالا سطح‌اند و از همان کانالِ
                // levels می‌آیند؛ لایهٔ جداگانه‌ای که با هر رفرش سینک شود دیگر وجود ندارد.

                for (const [id, existing] of objects) {
                    const next = desired.get(id);
                    if (!next || next.signature !== existing.signature) {
                        detach(existing);
                        objects.delete(id);
                    }
                }

                for (const [id, item] of desired) {
                    if (objects.has(id)) continue;
                    const primitive = new LiquidityMssGapPrimitive(item.level, item.kind);
                    candlestickSeries.attachPrimitive(primitive);
                    objects.set(id, { ...item, primitive });
                }

                currentProjection = projection;
                ensureInteractionHandlers();
                objects.forEach(entry => entry.primitive.refresh());
                return true;
            }

            function setContext(context) {
                if (!context?.exchange || !context?.marketType || !context?.symbol) {
                    activeContext = null;
                    clear();
                    return false;
                }
                const changed = !activeContext
                    || activeContext.exchange !== context.exchange
                    || activeContext.marketType !== context.marketType
                    || activeContext.symbol !== context.symbol
                    || activeContext.revision !== context.revision;
                activeContext = Object.freeze({
                    exchange: String(context.exchange),
                    marketType: String(context.marketType),
                    symbol: String(context.symbol),
                    revision: Number(context.revision || 0)
                });
                if (changed) clear();
                return true;
            }

            function clear() {
                for (const entry of objects.values()) detach(entry);
                objects.clear();
                currentProjection = null;
                selectedLevelId = null;
                hoveredLevelId = null;
                flashLevelId = null;
                flashTicksRemaining = 0;
                if (flashTimer) { clearInterval(flashTimer); flashTimer = null; }
                tooltipPinned = false;
                const tooltip = document.getElementById('lmg-v1-tooltip');
                if (tooltip) tooltip.remove();
                return true;
            }

            function select(levelId) {
                selectedLevelId = levelId || null;
                objects.forEach(entry => entry.primitive.refresh());
                return true;
            }

            // «محوِ موقت» — با دکمهٔ «🙈 محوِ خطوط» چارت (BELVEMEX-9) صدا زده می‌شود.
            // دیتا حذف نمی‌شود؛ فقط رسم/تعامل خاموش و با false دقیقاً برمی‌گردد.
            function setHidden(hidden) {
                overlayHidden = !!hidden;
                if (overlayHidden) {
                    hoveredLevelId = null;
                    unpinTooltip(); // محو شد ⇒ سنجاق هم برداشته و باکس بسته شود
                }
                objects.forEach(entry => entry.primitive.refresh());
                return true;
            }

            function levelLabel(level) {
                const tf = level.sourceTimeframe || '?';
                const side = normalizedKind(level.pivotType) === 'high' ? 'سقف' : 'کف';
                const price = asNumber(level.geometry?.price);
                return price !== null
                    ? `${tf} ${side} @ ${price.toLocaleString('en-US')}`
                    : `${tf} ${side}`;
            }

            function describe(levelId) {
                const level = (currentProjection?.levels || []).find(item => item.levelId === levelId);
                return level ? { levelId: level.levelId, label: levelLabel(level) } : null;
            }

            // Robust context-menu targeting: pixel hit tests are fragile across
            // coordinate spaces, so the menu falls back to the level whose LINE
            // PRICE is nearest to the right-clicked price.
            function nearestLevelByPrice(price) {
                const target = Number(price);
                if (!Number.isFinite(target) || !currentProjection) return null;
                let best = null;
                let bestDistance = Number.POSITIVE_INFINITY;
                for (const level of currentProjection.levels || []) {
                    const levelPrice = asNumber(level.geometry?.price);
                    if (levelPrice === null) continue;
                    const distance = Math.abs(levelPrice - target);
                    if (distance < bestDistance) {
                        bestDistance = distance;
                        best = level;
                    }
                }
                return best ? { levelId: best.levelId, label: levelLabel(best) } : null;
            }

            // User-initiated navigation only: jumps the viewport to the level's
            // origin box (plus its scenario events) and pulses the level so the
            // destination is unmistakable. The window is sized in bars of the
            // LEVEL's source timeframe — the C# host switches the chart to that
            // timeframe first, so the view is always readable.
            function focus(levelId) {
                if (!chart || !currentProjection) return false;
                const level = (currentProjection.levels || [])
                    .find(item => item.levelId === levelId);
                if (!level) return false;

                select(level.levelId);
                const start = toEpoch(level.originBox?.startTimeUtc || level.pivotTimeUtc);
                let end = toEpoch(level.originBox?.endTimeUtc || level.confirmedAtUtc);
                if (start === null) return false;
                const step = TF_SECONDS[level.sourceTimeframe]
                    || (end !== null && end > start ? (end - start) / 2 : 3600);
                if (end === null || end <= start) end = start + step * 2;

                const lastEvent = [level.mitigatedAtUtc, level.mssConfirmedAtUtc, level.gapDetectedAtUtc]
                    .map(toEpoch)
                    .filter(value => value !== null)
                    .reduce((max, value) => Math.max(max, value), end);
                // Show origin + scenario events, capped at ~90 bars so the view
                // stays readable even when mitigation came months later.
                const anchorEnd = Math.min(lastEvent, start + step * 90);
                try {
                    chart.timeScale().setVisibleRange({
                        from: start - step * 15,
                        to: anchorEnd + step * 15
                    });
                } catch (error) {
                    console.warn('[LiquidityMssGap] focus range rejected:', error.message);
                    return false;
                }
                startFlash(level.levelId);
                window.chrome?.webview?.postMessage(JSON.stringify({
                    type: 'liquidityMssGapSelected',
                    levelId: level.levelId,
                    scenarioId: level.scenarioId || null
                }));
                return true;
            }

            // پرش به زمانِ یک رویدادِ خاص از «سیرِ رویدادهای سطح» (کلیک روی آن رویداد در پنل).
            // ویوپورت را دورِ همان کندل مرکز می‌کند، سطح را انتخاب و ۳ بار چشمک می‌زند و بعد
            // انتخاب می‌ماند (startFlash). epochSeconds = زمانِ رخدادِ رویداد (UTC، ثانیه).
            function focusEventTime(levelId, epochSeconds) {
                if (!chart || !currentProjection) return false;
                const level = (currentProjection.levels || []).find(item => item.levelId === levelId);
                if (!level) return false;
                const epoch = Number(epochSeconds);
                if (!Number.isFinite(epoch)) return false;

                select(level.levelId);
                const step = TF_SECONDS[level.sourceTimeframe] || 3600;
                try {
                    chart.timeScale().setVisibleRange({ from: epoch - step * 18, to: epoch + step * 18 });
                } catch (error) {
                    console.warn('[LiquidityMssGap] focusEventTime range rejected:', error.message);
                    return false;
                }
                startFlash(level.levelId);
                window.chrome?.webview?.postMessage(JSON.stringify({
                    type: 'liquidityMssGapSelected',
                    levelId: level.levelId,
                    scenarioId: level.scenarioId || null
                }));
                return true;
            }

            // Hit test for the host chart's context menu. The coordinates the
            // host passes are container-relative and may be offset from pane
            // space, so a generous tolerance is used and the crosshair-tracked
            // hover id (pane-accurate, same source as the tooltip) is the
            // authoritative fallback.
            function hitTest(x, y) {
                const level = closestLevel({ x: Number(x), y: Number(y) }, 14);
                return level ? level.levelId : hoveredLevelId;
            }

            // چک‌باکس‌های پنل ⇒ کدام عناصرِ LMG رسم شوند.
            // opts = {lines,boxes,labels,mitigated,timeframes:{'1H':bool,'4H':bool,'1D':bool,'1W':bool}}.
            function setDisplayOptions(opts) {
                if (!opts || typeof opts !== 'object') return false;
                if ('lines' in opts) showLines = !!opts.lines;
                if ('boxes' in opts) showBoxes = !!opts.boxes;
                if ('labels' in opts) showLabels = !!opts.labels;
                if ('mitigated' in opts) showMitigated = !!opts.mitigated;
                if ('ownZigZag' in opts) showOwnZigZag = !!opts.ownZigZag;
                if ('tooltip' in opts) {
                    showTooltip = !!opts.tooltip;
                    // خاموش شد ⇒ باکسِ باز (سنجاق‌شده یا hover) همان لحظه بسته شود.
                    if (!showTooltip) {
                        unpinTooltip();
                        const open = document.getElementById('lmg-v1-tooltip');
                        if (open) open.style.display = 'none';
                    }
                }
                if (opts.timeframes && typeof opts.timeframes === 'object') {
                    for (const tf of Object.keys(visibleTimeframes)) {
                        if (tf in opts.timeframes) visibleTimeframes[tf] = !!opts.timeframes[tf];
                    }
                }
                if (showBoxes === false) { hoveredLevelId = null; }
                objects.forEach(entry => entry.primitive.refresh());
                return true;
            }

            // عکسِ متنیِ لایهٔ LMG برای دکمهٔ «🧾 JSON چارت» — فقط می‌خوانَد و هیچ حالتی را
            // تغییر نمی‌دهد. برای هر سطح، هم دادهٔ خامِ پروجکشن می‌آید و هم اینکه با فیلترهای
            // فعلی واقعاً رسم شده یا نه (و اگر نه، چرا) — تا «این خط کجاست؟» جوابِ متنی داشته باشد.
            function snapshotLevel(level) {
                const tf = level.sourceTimeframe;
                const reason = overlayHidden ? 'declutter'
                    : (!showLines ? 'linesOff'
                        : (tf && visibleTimeframes[tf] === false ? 'timeframeOff'
                            : (!showMitigated && normalizedKind(level.status) === 'mitigated' ? 'mitigatedHidden' : null)));
                const box = rect => rect ? {
                    x1: Math.round(rect.x1), y1: Math.round(rect.y1),
                    x2: Math.round(rect.x2), y2: Math.round(rect.y2)
                } : null;
                let linePixels = null, originPixels = null;
                if (reason === null) {
                    try { linePixels = box(geometryCoordinates(level)); } catch (err) { linePixels = null; }
                    try { originPixels = showBoxes ? box(originCoordinates(level)) : null; } catch (err) { originPixels = null; }
                }
                return {
                    ...level,
                    label: levelLabel(level),
                    rendered: reason === null,
                    hiddenReason: reason,
                    selected: level.levelId === selectedLevelId,
                    hovered: level.levelId === hoveredLevelId,
                    // مختصاتِ پیکسلیِ همان چیزی که روی صفحه کشیده شده (null یعنی بیرونِ کادر/محو).
                    linePixels,
                    originPixels,
                    narrativeFa: tooltipFa(level),
                    tooltipText: tooltipEn(level)
                };
            }

            function snapshot() {
                const projection = currentProjection;
                const levels = (projection?.levels || []).map(snapshotLevel);
                return {
                    available: true,
                    overlayHidden,
                    context: activeContext,
                    display: {
                        lines: showLines,
                        originBoxes: showBoxes,
                        labels: showLabels,
                        mitigated: showMitigated,
                        ownZigZag: showOwnZigZag,
                        tooltip: showTooltip,
                        timeframes: { ...visibleTimeframes }
                    },
                    selectedLevelId,
                    hoveredLevelId,
                    attachedObjectCount: objects.size,
                    projection: projection ? {
                        contractVersion: projection.contractVersion,
                        replayId: projection.replayId,
                        algorithmVersion: projection.algorithmVersion,
                        exchange: projection.exchange,
                        marketType: projection.marketType,
                        symbol: projection.symbol,
                        asOfUtc: projection.asOfUtc,
                        moduleStatus: projection.moduleStatus,
                        missingPolicyIds: projection.missingPolicyIds || [],
                        policyVersions: projection.policyVersions || []
                    } : null,
                    counts: {
                        levels: levels.length,
                        rendered: levels.filter(item => item.rendered).length,
                        pivots: projection?.pivots?.length || 0,
                        timeline: projection?.timeline?.length || 0
                    },
                    levels,
                    pivots: projection?.pivots || [],
                    timeline: projection?.timeline || []
                };
            }

            window.BELVEMEX.liquidityMssGap = Object.freeze({
                setContext,
                render,
                clear,
                select,
                setHidden,
                setDisplayOptions,
                focus,
                focusEventTime,
                hitTest,
                describe,
                nearestLevelByPrice,
                snapshot,
                diagnostics: () => ({
                    objectPrefix: OBJECT_PREFIX,
                    objectCount: objects.size,
                    levelCount: currentProjection?.levels?.length || 0,
                    selectedLevelId,
                    activeContext
                })
            });
        })();
        // LMG_OVERLAY_END
        """;
}
