using Pelrira.Reports.Maui.Engine.Core;
using Pelrira.Reports.Maui.Engine.Data;
using Pelrira.Reports.Maui.Engine.Rendering;
using ReportImages;

namespace Pelrira.Reports.Maui.Engine.Printing;

/// <summary>
/// Provides asynchronous bounded-memory rendering and export for a resolved report page set.
/// </summary>
public sealed class PreviewDocument
{
    /// <summary>
    /// The default encoded-cache limit, equal to 96 MiB.
    /// </summary>
    public const long DefaultCacheByteLimit = 96L * 1024L * 1024L;

    private readonly IReadOnlyList<ResolvedReportPage> pages;
    private readonly Dictionary<(int PageNumber, double Dpi), CacheEntry> cache = [];
    private readonly Dictionary<(int PageNumber, double Dpi), InflightRender> inflight = [];
    private readonly LinkedList<(int PageNumber, double Dpi)> cacheLru = new();
    private readonly object cacheGate = new();
    private readonly SemaphoreSlim renderGate = new(1, 1);
    private readonly SkiaPreviewRenderer renderer = new();
    private readonly long cacheByteLimit;
    private long cachedBytes;
    private long cacheHits;
    private long cacheMisses;
    private long coalescedRequests;
    private long completedRenders;
    private long evictions;

    /// <summary>
    /// Captures resolved pages for subsequent asynchronous preview rendering and export without a byte bound.
    /// </summary>
    /// <param name="sourcePages">At least one resolved page.</param>
    /// <exception cref="ArgumentNullException"><paramref name="sourcePages"/> is <see langword="null"/>.</exception>
    /// <exception cref="ArgumentException">The page set contains no elements.</exception>
    public PreviewDocument(IEnumerable<ResolvedReportPage> sourcePages)
        : this(sourcePages, null)
    {
    }

    /// <summary>
    /// Captures resolved pages for subsequent asynchronous preview rendering and export with a configured
    /// encoded-cache bound.
    /// </summary>
    /// <param name="sourcePages">At least one resolved page.</param>
    /// <param name="cacheOptions">Cache options; <see langword="null"/> uses
    /// <see cref="DefaultCacheByteLimit"/>.</param>
    /// <exception cref="ArgumentNullException"><paramref name="sourcePages"/> is <see langword="null"/>.</exception>
    /// <exception cref="ArgumentException">The page set contains no elements.</exception>
    /// <exception cref="ArgumentOutOfRangeException">
    /// <paramref name="cacheOptions"/>.<see cref="PreviewCacheOptions.ByteLimit"/> is less than one.
    /// </exception>
    public PreviewDocument(
        IEnumerable<ResolvedReportPage> sourcePages,
        PreviewCacheOptions? cacheOptions)
    {
        ArgumentNullException.ThrowIfNull(sourcePages);
        cacheOptions ??= new PreviewCacheOptions();
        if (cacheOptions.ByteLimit < 1)
            throw new ArgumentOutOfRangeException(nameof(cacheOptions), cacheOptions.ByteLimit, "ByteLimit must be at least one.");

        cacheByteLimit = cacheOptions.ByteLimit;
        // Each page document is cloned and its diagnostics copied, so later edits to the caller's
        // pages never change what this preview renders or exports.
        pages = sourcePages.Select(source => new ResolvedReportPage
        {
            Index = source.Index,
            Document = source.Document.Clone(),
            Diagnostics = [.. source.Diagnostics]
        }).ToArray();
        // Emptiness is checked after materializing because the source is an arbitrary enumerable
        // that may be lazy.
        if (pages.Count == 0)
            throw new ArgumentException("At least one resolved page is required.", nameof(sourcePages));
    }

    /// <summary>
    /// Prepares one independent design snapshot for high-quality asynchronous preview rendering and export.
    /// </summary>
    /// <param name="document">The design to clone and display.</param>
    /// <returns>A preview document with one logical page.</returns>
    public static PreviewDocument FromDesign(ReportDocument document)
        => FromDesign(document, null);

    /// <summary>
    /// Prepares one independent design snapshot for high-quality asynchronous preview rendering and export with a
    /// configured encoded-cache bound.
    /// </summary>
    /// <param name="document">The design to clone and display.</param>
    /// <param name="cacheOptions">Cache options; <see langword="null"/> uses
    /// <see cref="DefaultCacheByteLimit"/>.</param>
    /// <returns>A preview document with one logical page.</returns>
    public static PreviewDocument FromDesign(ReportDocument document, PreviewCacheOptions? cacheOptions)
    {
        ArgumentNullException.ThrowIfNull(document);
        // The design is not cloned here; the constructor makes the snapshot.
        return new PreviewDocument([new ResolvedReportPage { Index = 1, Document = document }], cacheOptions);
    }

    /// <summary>
    /// Gets the immutable library identity captured when the preview was created.
    /// </summary>
    public string RenderIdentity { get; } = Pelrira.Reports.Maui.Engine.Licensing.ReportsProductInfo.CacheIdentity;

    /// <summary>
    /// Gets the number of captured logical pages.
    /// </summary>
    public int PageCount => pages.Count;

    /// <summary>
    /// Returns the captured resolved page.
    /// </summary>
    /// <param name="pageNumber">The one-based logical page number.</param>
    /// <returns>The captured page with logical diagnostics.</returns>
    /// <exception cref="ArgumentOutOfRangeException">The page number is outside the captured range.</exception>
    public ResolvedReportPage GetPage(int pageNumber)
    {
        if (pageNumber < 1 || pageNumber > PageCount)
            throw new ArgumentOutOfRangeException(nameof(pageNumber), pageNumber, "The page number is outside the document page range.");

        return pages[pageNumber - 1];
    }

    /// <summary>
    /// Renders a logical page to PNG bytes and metadata, blocking until rendering completes.
    /// </summary>
    /// <param name="pageNumber">The one-based logical page number.</param>
    /// <param name="dpi">Rendering resolution; 144 DPI equals 200 percent.</param>
    /// <returns>Encoded preview bytes and dimensions.</returns>
    public PreviewPageImage RenderPage(int pageNumber, double dpi = 144.0)
        => RenderPageAsync(pageNumber, dpi).GetAwaiter().GetResult();

    /// <summary>
    /// Renders a logical page to PNG bytes and metadata asynchronously.
    /// </summary>
    /// <param name="pageNumber">The one-based logical page number.</param>
    /// <param name="dpi">Rendering resolution; 144 DPI equals 200 percent.</param>
    /// <param name="cancellationToken">Cancels rendering and export work.</param>
    /// <returns>Encoded preview bytes and dimensions.</returns>
    /// <exception cref="ArgumentOutOfRangeException">
    /// The page number is outside the captured range or DPI is not finite/positive.
    /// </exception>
    public async Task<PreviewPageImage> RenderPageAsync(
        int pageNumber,
        double dpi = 144.0,
        CancellationToken cancellationToken = default)
    {
        if (!double.IsFinite(dpi) || dpi <= 0)
            throw new ArgumentOutOfRangeException(nameof(dpi), "Preview DPI must be finite and positive.");
        cancellationToken.ThrowIfCancellationRequested();

        (int PageNumber, double Dpi) key = (pageNumber, dpi);
        InflightRender? pending;
        lock (cacheGate)
        {
            // A cache hit is served before the page range is validated, which is fine because only
            // valid pages ever reach the cache.
            if (cache.TryGetValue(key, out var cached))
            {
                cacheHits++;
                // Moving the node to the front keeps the list ordered most-recent-first, so
                // eviction from the tail removes the least recently used image.
                Touch(cached);
                return cached.Image;
            }

            _ = GetPage(pageNumber);
            // A finished entry that faulted or was canceled, or a running one whose cancellation was
            // requested, can still sit in the map until its own finally runs; it is dropped here so a
            // fresh request starts a new render instead of rethrowing the old failure.
            if (inflight.TryGetValue(key, out pending)
                && (pending.Cancellation.IsCancellationRequested
                    || (pending.Task.IsCompleted
                        && pending.Task.Status != TaskStatus.RanToCompletion)))
            {
                inflight.Remove(key);
                if (pending.Task.IsCompleted)
                    pending.Cancellation.Dispose();
                pending = null;
            }

            if (pending is null)
            {
                cacheMisses++;
                var renderCancellation = new CancellationTokenSource();
                pending = new InflightRender(renderCancellation);
                // The entry is registered before Task.Run, under the lock, so a concurrent request
                // for the same key finds it and joins instead of starting a second render.
                inflight.Add(key, pending);
                // The Task property is assigned after the entry is visible, but every reader of
                // Task runs under cacheGate, which this block still holds.
                pending.Task = Task.Run(
                    () => RenderAndCache(key, pending, renderCancellation.Token),
                    renderCancellation.Token);
            }
            else
            {
                coalescedRequests++;
            }

            pending.Waiters++;
        }

        try
        {
            // The shared render is awaited through WaitAsync, so a canceled caller stops waiting
            // without canceling the render itself; the finally block then decides whether anyone
            // still needs it.
            return await pending.Task.WaitAsync(cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            lock (cacheGate)
            {
                pending.Waiters--;
                // Only the last departing waiter cancels, and only while the render is unfinished,
                // so coalesced callers keep a render alive for each other and a completed result
                // still reaches the cache.
                if (pending.Waiters == 0 && !pending.Task.IsCompleted)
                    pending.Cancellation.Cancel();
            }
        }
    }

    private PreviewPageImage RenderAndCache(
        (int PageNumber, double Dpi) key,
        InflightRender pending,
        CancellationToken cancellationToken)
    {
        var acquired = false;
        try
        {
            // Only one page is rendered at a time across the whole document; waiting here honors
            // cancellation so a queued render that loses all its waiters never starts.
            renderGate.Wait(cancellationToken);
            acquired = true;
            var page = GetPage(key.PageNumber);
            var image = renderer.RenderPageCore(
                page.Document,
                page.Index,
                key.Dpi,
                null,
                cancellationToken);
            lock (cacheGate)
            {
                // A render that finished after its last waiter left, or after ClearCache, is
                // discarded rather than cached. Cancel runs under cacheGate too, so a render that
                // was dropped from inflight for a fresh request never stores its result.
                cancellationToken.ThrowIfCancellationRequested();
                // New renderer diagnostics are merged into the captured page with ordinal
                // de-duplication, so rendering the same page at several DPI values does not repeat
                // messages.
                foreach (var diagnostic in image.Diagnostics.Where(diagnostic =>
                    !page.Diagnostics.Contains(diagnostic, StringComparer.Ordinal)))
                {
                    page.Diagnostics.Add(diagnostic);
                }
                var node = cacheLru.AddFirst(key);
                cache[key] = new CacheEntry(image, node);
                cachedBytes += EstimateCachedBytes(image);
                completedRenders++;
                EnforceCacheBoundUnsafe();
                return image;
            }
        }
        finally
        {
            if (acquired)
                renderGate.Release();
            lock (cacheGate)
            {
                // Removal is guarded by reference equality because a newer render for the same key
                // may already have replaced this entry after a faulted task was pruned.
                if (inflight.TryGetValue(key, out var current) && ReferenceEquals(current, pending))
                {
                    inflight.Remove(key);
                    pending.Cancellation.Dispose();
                }
            }
        }
    }

    private void Touch(CacheEntry entry)
    {
        cacheLru.Remove(entry.Node);
        cacheLru.AddFirst(entry.Node);
    }

    private void EnforceCacheBoundUnsafe()
    {
        while (cachedBytes > cacheByteLimit)
        {
            var node = cacheLru.Last;
            // The newest entry is never evicted, so a single image larger than the limit stays
            // cached and cachedBytes may exceed cacheByteLimit.
            if (node is null || cache.Count <= 1)
                break;
            var key = node.Value;
            cacheLru.RemoveLast();
            // These checks keep the byte total consistent if the list ever holds a key the
            // dictionary lacks; such a node is just dropped.
            if (!cache.TryGetValue(key, out var entry))
                continue;
            if (!cache.Remove(key))
                continue;
            cachedBytes -= EstimateCachedBytes(entry.Image);
            evictions++;
        }
    }

    private static long EstimateCachedBytes(PreviewPageImage image)
        => checked((long)image.WidthPixels * image.HeightPixels * 4 + image.PngBytes.Length);

    /// <summary>
    /// Removes encoded preview images from memory, leaving captured source pages available for rendering and exports.
    /// </summary>
    public void ClearCache()
    {
        lock (cacheGate)
        {
            cache.Clear();
            cacheLru.Clear();
            cachedBytes = 0;
            // In-flight renders are canceled so results started before the clear are not added
            // afterward.
            foreach (var pending in inflight.Values)
                pending.Cancellation.Cancel();
        }
    }

    /// <summary>
    /// Returns a snapshot of cache counters and memory use.
    /// </summary>
    public PreviewCacheStatistics GetCacheStatistics()
    {
        lock (cacheGate)
        {
            return new PreviewCacheStatistics(
                cache.Count,
                cachedBytes,
                cacheByteLimit,
                inflight.Count,
                cacheHits,
                cacheMisses,
                coalescedRequests,
                completedRenders,
                evictions);
        }
    }

    /// <summary>
    /// Prefetches adjacent logical page previews into the encoded-image cache.
    /// </summary>
    /// <param name="pageNumber">The current logical page number.</param>
    /// <param name="dpi">Rendering resolution used for cached previews.</param>
    /// <param name="radius">Number of neighboring pages before and after <paramref name="pageNumber"/> to warm.</param>
    /// <param name="cancellationToken">Cancels pending preloading.</param>
    public async Task WarmAdjacentPagesAsync(
        int pageNumber,
        double dpi = 144.0,
        int radius = 1,
        CancellationToken cancellationToken = default)
    {
        // The center page is validated but not rendered; warming visits pages in alternating
        // order, next then previous, one at a time at each distance.
        _ = GetPage(pageNumber);
        if (!double.IsFinite(dpi) || dpi <= 0)
            throw new ArgumentOutOfRangeException(nameof(dpi), "Preview DPI must be finite and positive.");
        if (radius < 0)
            throw new ArgumentOutOfRangeException(nameof(radius), "Warm radius must be zero or greater.");

        for (var distance = 1; distance <= radius; distance++)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var next = pageNumber + distance;
            // Neighbors past either end are skipped, so a radius larger than the document is
            // allowed.
            if (next <= PageCount)
                await RenderPageAsync(next, dpi, cancellationToken).ConfigureAwait(false);

            cancellationToken.ThrowIfCancellationRequested();
            var previous = pageNumber - distance;
            if (previous >= 1)
                await RenderPageAsync(previous, dpi, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Saves all captured pages to a PDF file.
    /// </summary>
    /// <param name="path">The destination PDF path.</param>
    /// <param name="options">Optional PDF document metadata.</param>
    /// <param name="cancellationToken">Cancels export.</param>
    public void SavePdf(
        string path,
        PdfRenderOptions? options = null,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        FileWriter.Write(path, stream => SavePdf(stream, options, cancellationToken));
    }

    /// <summary>
    /// Writes all captured pages as one PDF document.
    /// </summary>
    /// <param name="stream">The writable destination stream.</param>
    /// <param name="options">Optional PDF document metadata.</param>
    /// <param name="cancellationToken">Cancels export.</param>
    public void SavePdf(
        Stream stream,
        PdfRenderOptions? options = null,
        CancellationToken cancellationToken = default)
    {
        new SkiaPdfRenderer().Render(SnapshotPages(), stream, options ?? new PdfRenderOptions(), cancellationToken);
    }

    /// <summary>
    /// Serializes all captured pages to a PDF document.
    /// </summary>
    /// <param name="options">Optional PDF document metadata.</param>
    /// <param name="cancellationToken">Cancels export.</param>
    /// <returns>Complete PDF bytes.</returns>
    public byte[] SavePdf(
        PdfRenderOptions? options = null,
        CancellationToken cancellationToken = default)
    {
        return new SkiaPdfRenderer().Render(SnapshotPages(), options ?? new PdfRenderOptions(), cancellationToken);
    }

    /// <summary>
    /// Renders and saves all captured pages to a PDF file on a background task.
    /// </summary>
    /// <param name="path">The destination PDF path.</param>
    /// <param name="options">Optional PDF document metadata.</param>
    /// <param name="cancellationToken">Cancels export.</param>
    public Task SavePdfAsync(
        string path,
        PdfRenderOptions? options = null,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // The snapshot is taken on the calling thread before the background task starts, so the
        // export reflects pages as of this call.
        var snapshot = SnapshotPages();
        return FileWriter.WriteAsync(
            path,
            stream => Task.Run(() =>
                new SkiaPdfRenderer().Render(
                    snapshot,
                    stream,
                    options ?? new PdfRenderOptions(),
                    cancellationToken),
            cancellationToken),
            cancellationToken);
    }

    /// <summary>
    /// Asynchronously serializes all captured pages to a PDF document.
    /// </summary>
    /// <param name="options">Optional PDF document metadata.</param>
    /// <param name="cancellationToken">Cancels export.</param>
    /// <returns>Complete PDF bytes.</returns>
    public Task<byte[]> SavePdfAsync(
        PdfRenderOptions? options = null,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var snapshot = SnapshotPages();
        return Task.Run(
            () => new SkiaPdfRenderer().Render(snapshot, options ?? new PdfRenderOptions(), cancellationToken),
            cancellationToken);
    }

    /// <summary>
    /// Creates the framework/native print document from the captured pages.
    /// </summary>
    /// <returns>A document for supported print targets or platform print dialogs.</returns>
    public MauiPrintDocument CreatePrintDocument()
        => new(SnapshotPages(), true);

    /// <summary>
    /// Each export gets its own deep copy, so the PDF or print renderer can never mutate the
    /// captured pages or their diagnostics.
    /// </summary>
    private ResolvedReportPage[] SnapshotPages()
        => pages.Select(source => new ResolvedReportPage
        {
            Index = source.Index,
            Document = source.Document.Clone(),
            Diagnostics = [.. source.Diagnostics]
        }).ToArray();

    private sealed record CacheEntry(
        PreviewPageImage Image,
        LinkedListNode<(int PageNumber, double Dpi)> Node);

    private sealed class InflightRender(CancellationTokenSource cancellation)
    {
        public CancellationTokenSource Cancellation { get; } = cancellation;
        /// <summary>
        /// Set just after construction while cacheGate is held; never null once other code can see
        /// the entry.
        /// </summary>
        public Task<PreviewPageImage> Task { get; set; } = null!;
        /// <summary>
        /// Read and written only under cacheGate.
        /// </summary>
        public int Waiters { get; set; }
    }
}
