/*
 * Counts successful trial saves per user and caps them at 50. A semaphore serializes ReadStatus
 * and SaveAsync within the process. A file next to the JSON store, opened with FileShare.None,
 * serializes the read-increment-write across processes. The in-memory count only rises, because
 * each read keeps the maximum of it and the stored value, so a lower or unreadable store never
 * refunds saves. Store problems become a diagnostic message instead of failing the save; only the
 * caller's write delegate decides between Saved and Failed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Localization;

namespace Pelrira.Reports.Wpf.Designer;

/// <summary>Counts and serializes successful trial WPF saves.</summary>
internal sealed class DesignerSaveService(bool trial,string storePath)
{
    internal const int Limit=50;
    private readonly SemaphoreSlim gate=new(1,1);
    /// <summary>
    /// Highest count seen by this instance. It never decreases.
    /// </summary>
    private int sessionCount;
    /// <summary>
    /// Last store-failure message. It is returned with each result and cleared only by a later
    /// successful store write.
    /// </summary>
    private string? diagnostic;

    /// <summary>
    /// The designer's own service: trial as the product reports it, counting in the user's trial
    /// store, which stays outside the test redirect in desktop distributions.
    /// </summary>
    internal DesignerSaveService():this(Pelrira.Reports.Maui.Engine.Licensing.ReportsProductInfo.IsTrial,
        DesignerStateLocation.ResolveTrialStore(Path.Combine(DesignerStateLocation.UserRoot,"DesignerTrial.json")))
    {
    }

    internal (int? RemainingSaves,string? Message) ReadStatus()
    {
        // Outside trial there is no limit to report and no message.
        if(!trial)return(null,null);
        gate.Wait();
        try
        {
            try
            {
                if(File.Exists(storePath))
                {
                    using var document=JsonDocument.Parse(File.ReadAllText(storePath));
                    sessionCount=Math.Max(sessionCount,ReadCount(document.RootElement));
                }
            }
            catch(Exception error) when(IsStoreFailure(error))
            {
                diagnostic=StringTable.GetString68();
            }
            // For example, a stored count of 12 gives 50 - 12 = 38 remaining.
            return(Limit-sessionCount,diagnostic);
        }
        finally{gate.Release();}
    }

    private static int ReadCount(JsonElement root)
    {
        // Rejects a store whose version is not 1 or whose trial marker differs. Missing properties
        // throw KeyNotFoundException and wrong value kinds throw InvalidOperationException, and
        // both count as store failures.
        if(root.GetProperty(StringTable.GetString69()).GetInt32()!=1||
            root.GetProperty(StringTable.GetString70()).GetString()!=StringTable.GetString66())throw new InvalidDataException();
        var sessions=root.GetProperty(StringTable.GetString71()).GetInt32();
        // Out-of-range counts are treated as corrupt rather than clamped.
        if(sessions<0||sessions>Limit)throw new InvalidDataException();
        return sessions;
    }

    internal async Task<DesignerSaveResult> SaveAsync(string? target,Func<string,Task> write)
    {
        // A null target returns Cancelled without taking the gate or counting anything.
        if(target==null)return new(DesignerSaveOutcome.Cancelled,null);
        await gate.WaitAsync().ConfigureAwait(false);
        FileStream? fileLock=null;
        try
        {
            if(!trial)
            {
                // Without trial, the write still runs under the gate, but no store is touched and
                // Remaining stays null.
                try{await write(target).ConfigureAwait(false);return new(DesignerSaveOutcome.Saved,null);}
                catch(Exception error){return new(DesignerSaveOutcome.Failed,null,Error:error);}
            }
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(storePath)!);
                // Retries the exclusive open up to 100 times, 20 ms apart (about two seconds),
                // while another process holds it. The 101st IOException passes the filter and
                // reaches the store-failure handler.
                for(var attempt=0;;attempt++)
                    try
                    {
                        fileLock=new(storePath+StringTable.GetString530(),FileMode.OpenOrCreate,
                            FileAccess.ReadWrite,FileShare.None);
                        break;
                    }
                    catch(IOException) when(attempt<100)
                    {
                        await Task.Delay(20).ConfigureAwait(false);
                    }
                if(File.Exists(storePath))
                {
                    using var readDocument=JsonDocument.Parse(File.ReadAllText(storePath));
                    sessionCount=Math.Max(sessionCount,ReadCount(readDocument.RootElement));
                }
            }
            catch(Exception error) when(IsStoreFailure(error))
            {
                // Dropping the lock makes the later persist step skip, while the save itself
                // proceeds against the in-memory count.
                fileLock?.Dispose();
                fileLock=null;
                diagnostic=StringTable.GetString68();
            }
            // The limit is checked after the reload, so a count raised by another process applies.
            // At 50 the write is never called.
            if(sessionCount>=Limit)return new(DesignerSaveOutcome.Denied,0,diagnostic);
            try{await write(target).ConfigureAwait(false);}
            catch(Exception error){return new(DesignerSaveOutcome.Failed,Limit-sessionCount,diagnostic,error);}
            // The count rises only after the write succeeds.
            sessionCount++;
            if(fileLock!=null)
            {
                // The new count goes to a uniquely named temporary file, is flushed to disk and is
                // then moved over the store, so the store is replaced in one step rather than
                // rewritten in place.
                var replacement=storePath+StringTable.GetString77()+
                    Guid.NewGuid().ToString(StringTable.GetString78())+StringTable.GetString79();
                try
                {
                    using(var stream=new FileStream(replacement,FileMode.CreateNew,
                        FileAccess.Write,FileShare.None))
                    {
                        JsonSerializer.Serialize(stream,new{version=1,trial=StringTable.GetString66(),
                            sessions=sessionCount});
                        stream.Flush(true);
                    }
                    File.Move(replacement,storePath,overwrite:true);
                    // A successful persist clears any earlier diagnostic.
                    diagnostic=null;
                }
                catch(Exception error) when(IsStoreFailure(error))
                {
                    diagnostic=StringTable.GetString68();
                }
                finally
                {
                    // Removes the temporary file when the move did not happen.
                    try{if(File.Exists(replacement))File.Delete(replacement);}
                    catch(Exception cleanupError) when(IsStoreFailure(cleanupError))
                    {diagnostic=StringTable.GetString68();}
                }
            }
            return new(DesignerSaveOutcome.Saved,Limit-sessionCount,diagnostic);
        }
        finally{fileLock?.Dispose();gate.Release();}
    }

    /// <summary>
    /// These exception kinds are treated as store problems, and any other exception from store
    /// access propagates.
    /// </summary>
    private static bool IsStoreFailure(Exception error)=>error is IOException or
        UnauthorizedAccessException or JsonException or InvalidOperationException or
        KeyNotFoundException or FormatException or System.Security.SecurityException or
        InvalidDataException;
}
