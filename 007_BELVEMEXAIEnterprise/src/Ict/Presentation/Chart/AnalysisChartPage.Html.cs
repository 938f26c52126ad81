/*
 * Builds a chart page's HTML from the Page template by replacing two script markers; the inline
 * library placeholder comment is left in the returned text. In the page, the host sends bars
 * through loadHistory, updateCandle and prependHistory. Scrolling near either end posts a
 * loadMoreHistory or loadNewerHistory request, and historyPending blocks repeat requests until a
 * load, abortHistoryLoad or setNoMoreHistory clears it. The overlay functions store shapes under a
 * key in layers, and two primitives attached to the series paint the behind and in-front shapes on
 * each redraw. Every data change rebuilds gaps, sessions and markers.
 */
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Resources;

namespace BELVEMEX.AI.Enterprise.Ict.Presentation.Chart
{
    public static partial class AnalysisChartPage
    {
        /// <summary>
        /// The chart page: one candlestick series in <c>#chart-container</c>, the functions
        /// <see cref="IctChartScripts"/> calls, the history/logo calls of the Lens host and the LMG layer.
        /// The chart library goes in at <see cref="ChartLibrary.Placeholder"/>.
        /// </summary>
        public static string Html() => Page
            .Replace("/*NO_TRADING*/", NoTradingStandIns, StringComparison.Ordinal)
            .Replace("/*LMG_OVERLAY*/", LiquidityMssGapChartScript.Content, StringComparison.Ordinal);

        private const string Page = """
<!DOCTYPE html>
<html><head><meta charset="utf-8">
<style>
html,body{margin:0;height:100%;overflow:hidden;background:#131722}
#chart-container{position:absolute;inset:0}
#chart-logo{position:absolute;z-index:4;pointer-events:none;display:none}
</style>
<!-- INLINE_CHART_LIB_PLACEHOLDER -->
</head><body><div id="chart-container"></div>
<script>
'use strict';
function post(msg) { try { window.chrome?.webview?.postMessage(JSON.stringify(msg)); } catch (e) { } }
window.addEventListener('error', e => post({ type: 'chartError', message: String(e.message || e.error || 'script error') }));
window.addEventListener('unhandledrejection', e => post({ type: 'chartError', message: String(e.reason?.message || e.reason) }));

const container = document.getElementById('chart-container');
var chart = LightweightCharts.createChart(container, {
    autoSize: true,
    layout: { background: { color: '#131722' }, textColor: '#d1d4dc' },
    grid: { vertLines: { color: '#1e222d' }, horzLines: { color: '#1e222d' } },
    crosshair: { mode: LightweightCharts.CrosshairMode.Normal },
    timeScale: { timeVisible: true, secondsVisible: false, rightOffset: 8 }
});
var candlestickSeries = chart.addCandlestickSeries({
    upColor: '#26a69a', downColor: '#ef5350', borderVisible: false, wickUpColor: '#26a69a', wickDownColor: '#ef5350'
});
/*NO_TRADING*/

// ---- candles and history paging ----
let historyPending = false, noMoreHistory = false;
function candles() { return candlestickSeries.data(); }
function step() { const d = candles(); return d.length > 1 ? d[d.length - 1].time - d[d.length - 2].time : 60; }

function loadHistory(bars) {
    historyPending = false; noMoreHistory = false;
    candlestickSeries.setData(bars);
    chart.timeScale().setVisibleLogicalRange({ from: Math.max(0, bars.length - 150), to: bars.length + 8 });
    dataChanged();
    return true;
}
function updateCandle(bar) {
    const n = candles().length;
    candlestickSeries.update(bar);
    if (candles().length !== n) dataChanged(); else redraw();
    return true;
}
// Older or newer bars: merged by time with what is drawn, the view stays where it is.
function prependHistory(bars) {
    historyPending = false;
    const range = chart.timeScale().getVisibleRange();
    const byTime = new Map();
    candles().forEach(c => byTime.set(c.time, c));
    bars.forEach(c => byTime.set(c.time, c));
    candlestickSeries.setData([...byTime.values()].sort((a, b) => a.time - b.time));
    if (range) chart.timeScale().setVisibleRange(range);
    dataChanged();
    return true;
}
function setNoMoreHistory() { historyPending = false; noMoreHistory = true; return true; }
function abortHistoryLoad(source) { historyPending = false; return true; }

chart.timeScale().subscribeVisibleLogicalRangeChange(range => {
    const d = candles();
    if (!range || historyPending || d.length < 2) return;
    if (range.from < 10 && !noMoreHistory) {
        historyPending = true;
        post({ type: 'loadMoreHistory', beforeTimestamp: d[0].time });
    } else if (range.to > d.length - 2) {
        const last = d[d.length - 1].time;
        if (last + 2 * step() < Date.now() / 1000) {
            historyPending = true;
            post({ type: 'loadNewerHistory', afterTimestamp: last });
        }
    }
});

// ---- overlay drawing: shapes in two layers (behind and over the candles) ----
// box {t1,t2,p1,p2,fill,stroke,width,dash,label,mid}, seg {t1,p1,t2,p2,color,width,dash,label},
// band {t1,t2,fill,label} (full height). t2 null = to the right edge.
const layers = {};
let overlaysHidden = false;
let structureMarkers = [];

function xOf(t) {
    const ts = chart.timeScale();
    if (t === null || t === undefined) return ts.width();
    const d = candles(), n = d.length;
    if (!n) return null;
    let idx;
    if (t <= d[0].time) idx = (t - d[0].time) / step();
    else if (t >= d[n - 1].time) idx = n - 1 + (t - d[n - 1].time) / step();
    else {
        let lo = 0, hi = n - 1;
        while (hi - lo > 1) { const mid = (lo + hi) >> 1; if (d[mid].time <= t) lo = mid; else hi = mid; }
        idx = lo + (t - d[lo].time) / (d[hi].time - d[lo].time);
    }
    return ts.logicalToCoordinate(idx);
}
function yOf(p) { return candlestickSeries.priceToCoordinate(p); }
function rgba(color, opacity) {
    const m = /^#([0-9a-f]{2})?([0-9a-f]{6})$/i.exec(String(color || '').trim());
    if (!m) return color || '#808080';
    const a = (m[1] ? parseInt(m[1], 16) / 255 : 1) * (opacity ?? 1), v = parseInt(m[2], 16);
    return `rgba(${v >> 16 & 255},${v >> 8 & 255},${v & 255},${Math.max(0, Math.min(1, a))})`;
}
function dashOf(style) {
    if (style === 'dashed') return [6, 4];
    if (style === 'dotted') return [2, 3];
    const parts = String(style || '').split(',').map(Number).filter(v => v > 0);
    return parts.length >= 2 ? parts : [];
}

function paint(ctx, size, back) {
    if (overlaysHidden) return;
    ctx.font = '11px sans-serif';
    for (const key in layers) for (const s of layers[key]) {
        if (!!s.back !== back) continue;
        const x1 = xOf(s.t1), x2 = xOf(s.t2);
        if (x1 === null || x2 === null) continue;
        ctx.setLineDash(s.dash || []);
        if (s.kind === 'seg') {
            const y1 = yOf(s.p1), y2 = yOf(s.p2 ?? s.p1);
            if (y1 === null || y2 === null) continue;
            ctx.strokeStyle = s.color; ctx.lineWidth = s.width || 1;
            ctx.beginPath(); ctx.moveTo(x1, y1); ctx.lineTo(x2, y2); ctx.stroke();
            if (s.label) { ctx.fillStyle = s.color; ctx.fillText(s.label, Math.min(x1, x2) + 3, Math.min(y1, y2) - 3); }
            continue;
        }
        const band = s.kind === 'band';
        const ya = band ? 0 : yOf(s.p1), yb = band ? size.height : yOf(s.p2);
        if (ya === null || yb === null) continue;
        const left = Math.min(x1, x2), top = Math.min(ya, yb), w = Math.abs(x2 - x1), h = Math.abs(yb - ya);
        ctx.fillStyle = s.fill; ctx.fillRect(left, top, w, h);
        if (s.stroke) { ctx.strokeStyle = s.stroke; ctx.lineWidth = s.width || 1; ctx.strokeRect(left, top, w, h); }
        if (s.mid) { ctx.strokeStyle = s.mid; ctx.lineWidth = 1; ctx.setLineDash([4, 3]); ctx.beginPath(); ctx.moveTo(left, top + h / 2); ctx.lineTo(left + w, top + h / 2); ctx.stroke(); }
        if (s.label) { ctx.fillStyle = s.labelColor || '#d1d4dc'; ctx.fillText(s.label, left + 3, top + 12); }
    }
    ctx.setLineDash([]);
}
class OverlayLayer {
    constructor(back) {
        this.view = {
            zOrder: () => back ? 'bottom' : 'normal',
            renderer: () => ({ draw: target => target.useMediaCoordinateSpace(scope => paint(scope.context, scope.mediaSize, back)) })
        };
    }
    attached(param) { this.requestUpdate = param.requestUpdate; }
    detached() { this.requestUpdate = null; }
    paneViews() { return [this.view]; }
    updateAllViews() { }
    autoscaleInfo() { return null; }
}
const backLayer = new OverlayLayer(true), frontLayer = new OverlayLayer(false);
candlestickSeries.attachPrimitive(backLayer);
candlestickSeries.attachPrimitive(frontLayer);
function redraw() { backLayer.requestUpdate?.(); frontLayer.requestUpdate?.(); }
function setLayer(key, shapes) { layers[key] = shapes; redraw(); return true; }
function dataChanged() { buildGaps(); buildSessions(); setStructureMarkers(); redraw(); }

function setAllOverlaysHidden(hidden) {
    overlaysHidden = !!hidden;
    setStructureMarkers();
    window.BELVEMEX?.liquidityMssGap?.setHidden(overlaysHidden);
    redraw();
    return true;
}

// ---- fair value gaps ----
let fvg = { renderOrder: 'background', boxOpacity: 0.2, lineOpacity: 0.6, bullishColor: '#26a69a', bearishColor: '#ef5350', lineThickness: 1, lineStyle: 'dashed', showProjections: true };
let gapData = [], fvgShowAll = true;
function buildGaps() {
    return setLayer('gaps', gapData.filter(g => fvgShowAll || !g.isMitigated).map(g => {
        const color = (g.type === 'Bullish' ? fvg.bullishColor : fvg.bearishColor) || g.color;
        return {
            t1: g.startTime, t2: g.mitigationTime ?? (fvg.showProjections ? null : g.startTime + 3 * step()),
            p1: g.topPrice, p2: g.bottomPrice, fill: rgba(color, fvg.boxOpacity), stroke: rgba(color, fvg.lineOpacity),
            width: fvg.lineThickness, dash: dashOf(fvg.lineStyle), back: fvg.renderOrder !== 'foreground'
        };
    }));
}
function drawGaps(gaps) { gapData = gaps || []; return buildGaps(); }
function clearGaps(all) { gapData = []; return buildGaps(); }
function setGapProjections(show) { fvg.showProjections = !!show; return buildGaps(); }
function updateFvgStyles(settings) { fvg = Object.assign(fvg, settings); return buildGaps(); }
function updateFvgFilter(showAll) { fvgShowAll = !!showAll; return buildGaps(); }

// ---- market structure (markers), trendlines, BOS, zigzag ----
function setStructureMarkers() {
    const times = new Set(candles().map(c => c.time));
    candlestickSeries.setMarkers(overlaysHidden ? [] : structureMarkers.filter(m => times.has(m.time)));
}
function drawMarketStructure(points) {
    structureMarkers = (points || []).map(p => ({ time: p.time, position: p.markerPosition, color: p.color, shape: p.markerShape, text: p.type }))
        .sort((a, b) => a.time - b.time);
    setStructureMarkers();
    return true;
}
function clearMarketStructure() { structureMarkers = []; setStructureMarkers(); return true; }

let tl = { showTrendlines: true, supportColor: null, resistanceColor: null, thickness: 1, tlStyle: 'solid', tlOpacity: 1, showBOS: true, bullishBosColor: null, bearishBosColor: null, bosThickness: 1, bosStyle: 'dashed', bosOpacity: 1, showBosLabels: true };
let trendlineData = [], bosData = [];
function buildTrendlines() {
    return setLayer('trendlines', !tl.showTrendlines ? [] : trendlineData.map(t => ({
        kind: 'seg', t1: t.startTime, p1: t.startPrice, t2: t.endTime, p2: t.endPrice,
        color: rgba((t.type === 'Support' ? tl.supportColor : tl.resistanceColor) || t.color, tl.tlOpacity), width: tl.thickness, dash: dashOf(tl.tlStyle)
    })));
}
function buildBos() {
    return setLayer('bos', !tl.showBOS ? [] : bosData.map(b => ({
        kind: 'seg', t1: b.time - 8 * step(), p1: b.price, t2: b.time,
        color: rgba((b.type === 'Bullish' ? tl.bullishBosColor : tl.bearishBosColor) || b.color, tl.bosOpacity),
        width: tl.bosThickness, dash: dashOf(tl.bosStyle), label: tl.showBosLabels ? 'BOS' : null
    })));
}
function drawTrendlines(lines) { trendlineData = lines || []; return buildTrendlines(); }
function clearTrendlines() { trendlineData = []; return buildTrendlines(); }
function drawBOS(list) { bosData = list || []; return buildBos(); }
function clearBOS() { bosData = []; return buildBos(); }
function updateTrendlineSettings(settings) { tl = Object.assign(tl, settings); buildTrendlines(); return buildBos(); }
function drawZigZag(zigzag) {
    const p = zigzag?.points || [], s = zigzag?.style || {}, shapes = [];
    for (let i = 1; i < p.length; i++)
        shapes.push({ kind: 'seg', t1: p[i - 1].time, p1: p[i - 1].price, t2: p[i].time, p2: p[i].price, color: rgba(s.color, s.opacity), width: s.thickness, dash: dashOf(s.style) });
    return setLayer('zigzag', shapes);
}
function clearZigZag() { return setLayer('zigzag', []); }

// ---- order blocks, higher-timeframe order blocks, MSS, premium/discount ----
let obData = [], obSettings = {}, obShowAll = true;
function buildOrderBlocks() {
    return setLayer('orderBlocks', obData.filter(o => obShowAll || !o.isMitigated).map(o => {
        o = Object.assign({}, o, obSettings);
        return {
            t1: o.startTime, t2: null, p1: o.topPrice, p2: o.bottomPrice, fill: rgba(o.fillColor, o.boxOpacity),
            stroke: rgba(o.fillColor, o.borderOpacity), width: o.borderThickness, dash: dashOf(o.borderStyle),
            mid: o.showMidLevel ? rgba(o.fillColor, o.midLevelOpacity) : null, label: o.showLabels ? o.label : null,
            back: o.renderOrder !== 'foreground'
        };
    }));
}
function drawOrderBlocks(blocks) { obData = blocks || []; return buildOrderBlocks(); }
function clearOrderBlocks(all) { obData = []; return buildOrderBlocks(); }
function updateOrderBlockSettings(settings) { obSettings = settings || {}; return buildOrderBlocks(); }
function updateOrderBlockFilter(showAll) { obShowAll = !!showAll; return buildOrderBlocks(); }

function drawMtfOrderBlocks(blocks) {
    return setLayer('mtfOrderBlocks', (blocks || []).map(o => ({
        t1: o.startTime, t2: null, p1: o.topPrice, p2: o.bottomPrice, fill: rgba(o.tfColor, o.tfOpacity),
        stroke: rgba(o.tfColor, o.borderColor), width: o.tfThickness, dash: dashOf(o.tfStyle),
        mid: o.showMidLevel ? rgba(o.tfColor, o.midLevelOpacity) : null, label: o.label || null, back: true
    })));
}
function clearMtfOrderBlocks(all) { return setLayer('mtfOrderBlocks', []); }

function drawMss(zones) {
    return setLayer('mss', (zones || []).map(m => ({
        t1: m.t, t2: m.e, p1: m.h, p2: m.l, fill: rgba(m.fillColor, m.boxOpacity), stroke: rgba(m.fillColor, m.borderOpacity),
        width: m.borderThickness, dash: dashOf(m.borderStyle), label: m.showLabels ? m.label : null, back: m.renderOrder === 'background'
    })));
}
function clearMss() { return setLayer('mss', []); }

function drawPremiumDiscount(pd) {
    const t1 = Math.min(pd.highTime, pd.lowTime), labels = pd.showLabels;
    return setLayer('premiumDiscount', [
        { t1, t2: null, p1: pd.h, p2: pd.eq, fill: rgba(pd.premiumColor, pd.zoneOpacity), label: labels ? 'Premium' : null, back: true },
        { t1, t2: null, p1: pd.eq, p2: pd.l, fill: rgba(pd.discountColor, pd.zoneOpacity), label: labels ? 'Discount' : null, back: true },
        { kind: 'seg', t1, p1: pd.eq, t2: null, color: rgba(pd.equilibriumColor, pd.eqOpacity), width: pd.eqThickness, dash: [6, 4], label: labels ? 'EQ' : null, back: true }
    ]);
}
function clearPremiumDiscount() { return setLayer('premiumDiscount', []); }

// ---- display time zone: the time axis and the crosshair read chartTimezone ----
// Per tick mark type (year, month, day, time, time with seconds), then the crosshair's date and time.
const timeFormats = [{ year: 'numeric' }, { month: 'short' }, { day: 'numeric' },
    { hour: '2-digit', minute: '2-digit', hourCycle: 'h23' }, { hour: '2-digit', minute: '2-digit', second: '2-digit', hourCycle: 'h23' },
    { day: '2-digit', month: 'short', year: '2-digit', hour: '2-digit', minute: '2-digit', hourCycle: 'h23' }];
function setDisplayZone(zone) {
    const f = timeFormats.map(o => {
        try { return new Intl.DateTimeFormat(navigator.language, Object.assign({ timeZone: zone }, o)); }
        catch (e) { return new Intl.DateTimeFormat(navigator.language, Object.assign({ timeZone: 'UTC' }, o)); }
    });
    chart.applyOptions({
        localization: { timeFormatter: t => f[5].format(new Date(t * 1000)) },
        timeScale: { tickMarkFormatter: (t, type) => f[type].format(new Date(t * 1000)) }
    });
}

// ---- ICT kill zones: bands over the intraday bars whose New York time of day is inside a window ----
let sessions = null;
const formatters = {};
function minuteOfDay(t, zone) {
    let f = formatters[zone];
    if (!f) {
        try { f = new Intl.DateTimeFormat('en-US', { timeZone: zone, hour: '2-digit', minute: '2-digit', hourCycle: 'h23' }); }
        catch (e) { f = new Intl.DateTimeFormat('en-US', { timeZone: 'UTC', hour: '2-digit', minute: '2-digit', hourCycle: 'h23' }); }
        formatters[zone] = f;
    }
    const parts = f.formatToParts(new Date(t * 1000));
    return (Number(parts.find(p => p.type === 'hour').value) % 24) * 60 + Number(parts.find(p => p.type === 'minute').value);
}
function inWindow(start, end, minute) {
    start = ((start % 1440) + 1440) % 1440; end = ((end % 1440) + 1440) % 1440;
    if (start === end) return false;
    return start < end ? minute >= start && minute < end : minute >= start || minute < end;
}
function buildSessions() {
    const s = sessions, d = candles(), shapes = [];
    if (s && d.length > 1 && step() < 86400) {
        const zones = [
            [s.showIctLondonSession, s.ictLondonStartMinutes, s.ictLondonEndMinutes, s.ictLondonColor, s.ictLondonOpacity, 'London'],
            [s.showIctNewYorkSession, s.ictNewYorkStartMinutes, s.ictNewYorkEndMinutes, s.ictNewYorkColor, s.ictNewYorkOpacity, 'New York'],
            [s.showIctNewYorkPmSession, s.ictNewYorkPmStartMinutes, s.ictNewYorkPmEndMinutes, s.ictNewYorkPmColor, s.ictNewYorkPmOpacity, 'NY PM'],
            [s.showIctAsiaSession, s.ictAsiaStartMinutes, s.ictAsiaEndMinutes, s.ictAsiaColor, s.ictAsiaOpacity, 'Asia']
        ].filter(z => z[0]);
        const minutes = d.map(c => minuteOfDay(c.time, 'America/New_York'));
        for (const [, start, end, color, opacity, name] of zones) {
            let from = -1;
            for (let i = 0; i <= d.length; i++) {
                const inside = i < d.length && inWindow(start, end, minutes[i]);
                if (inside && from < 0) from = i;
                if (!inside && from >= 0) {
                    shapes.push({ kind: 'band', t1: d[from].time, t2: d[i - 1].time + step(), fill: rgba(color, opacity), label: s.showLabels ? name : null, back: true });
                    from = -1;
                }
            }
        }
    }
    return setLayer('sessions', shapes);
}
function updateSessionSettings(settings) {
    sessions = settings;
    setDisplayZone(settings?.chartTimezone || 'America/New_York');
    return buildSessions();
}

// ---- last-candle extremes ----
function drawLastCandleExtremes(levels) {
    return setLayer('lastCandleExtremes', (levels || []).map(l => ({
        kind: 'seg', t1: l.time, p1: l.price, t2: null, color: l.color, width: l.lineWidth, dash: dashOf(l.dashPattern), label: l.label
    })));
}
function clearLastCandleExtremes(all) { return setLayer('lastCandleExtremes', []); }

// ---- logo ----
let logoPlacement = { position: 'topRight', size: 120, opacity: 0.5, marginX: 12, marginY: 12, visible: true };
function placeLogo() {
    const img = document.getElementById('chart-logo');
    if (!img) return;
    const p = logoPlacement, s = img.style;
    s.display = p.visible && img.src ? 'block' : 'none';
    s.width = p.size + 'px'; s.opacity = p.opacity;
    s.top = s.bottom = s.left = s.right = '';
    s[String(p.position).startsWith('bottom') ? 'bottom' : 'top'] = p.marginY + 'px';
    s[String(p.position).endsWith('Left') ? 'left' : 'right'] = p.marginX + 'px';
}
function setLogo(src) {
    let img = document.getElementById('chart-logo');
    if (!img) { img = document.createElement('img'); img.id = 'chart-logo'; container.appendChild(img); }
    img.src = src;
    placeLogo();
    return true;
}
function setLogoPlacement(placement) { logoPlacement = Object.assign(logoPlacement, placement); placeLogo(); return true; }
</script>
<script>
/*LMG_OVERLAY*/
</script>
<script>
// A double click on an LMG level asks the host to focus it.
chart.subscribeDblClick(param => {
    if (!param?.point) return;
    const levelId = window.BELVEMEX?.liquidityMssGap?.hitTest(param.point.x, param.point.y);
    if (levelId) post({ type: 'liquidityMssGapFocus', levelId });
});
</script>
</body></html>
""";
    }
}
