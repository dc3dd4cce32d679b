/*
 * Parses a cache directive's attributes when the directive is constructed, and rejects unknown
 * names, bad values and incomplete combinations. At run time ApplyCache takes one of two paths. A
 * keyed cache only builds keyName. A file cache is tested for freshness against the script's
 * timestamp, an optional dependency list or a duration window, and a hit is either replayed
 * through a ResultWriter or copied as raw bytes. On a miss in raw-copy mode, ApplyCache registers
 * a CacheWriter with the context, and FinishCache commits it afterwards. The loaded flag records
 * whether cached output was fully served and is exposed through IsLoaded.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;

namespace SapHana.Metadata {
internal sealed class CacheKeyword: DirectiveBase {
internal static DirectiveInfo Descriptor = new DirectiveInfo("cache", "rsb:cache", "api:cache", "arc:cache");

private CacheWriter cacheWriter;
/// <summary>
/// When true, a hit is replayed through a ResultWriter. ApplyCache clears it for .rst or .aspx
/// sources when context.SC() is non-null, which switches to a raw byte copy and, on a miss, to
/// recording a new cache file.
/// </summary>
public  bool replayCached = true;

private string keywordName, priority = "default";
/// <summary>
/// Stays -1 when no duration attribute is given. The constructor then requires a dependency for
/// file caching, so IsCacheValid only reaches the duration test with a real value.
/// </summary>
internal long durationMinutes = -1; // number of minutes before this feed must be refreshed

private ExpressionValue fileExpr; // file
private ExpressionValue dependencyExpr; // dependency
private ExpressionValue recurseDepExpr; // recurse dependency
private ExpressionValue keyExpr; // key
private ExpressionValue updateExpr; // update

private string filePath; // absolute path to the file
private int format; // type of feed to output
private string tableName; // table name
private string keyName; // key name

private DomNode node;
// end feed flag
private bool loaded;
/// <summary>
/// Its extension selects raw-copy mode, and the cache file must be newer than this file's timestamp
/// to count as a hit.
/// </summary>
private string sourcePath;

public CacheKeyword(DomNode node): base() {
    this.node = node;
    keywordName = Descriptor.H(node);
    this.sourcePath = this.node.kby.kbl;

    // Rejects the directive unless ParentRules.khf accepts the parent's kind.
    ParentValidator.L(this.node.D());
    if(!ParentRules.khf.C(this.node.D().K())) {
        throw new IncludeException(keywordName,
            "Only results of a script can be cached, " + keywordName +
             " cannot be a child of " + this.node.D().i() + ".", this.node);
    }

    // validate attributes
    int attributeCount = 0;
    // Attributes are handled in order, so a repeated name overwrites the earlier value. Any name
    // not matched below aborts construction.
    for(AttributeEnumerator attributes = this.node.Y.P(); attributes.aSY(); attributeCount++) {
        AttributeInfo attribute = (AttributeInfo)attributes.aSa();
        string name = attribute.H();
        string value = attribute.C();

        if(name.Equals("duration")) {
            try {
                // Only whole numbers that fit an int pass; "1.5" or "ten" raises the
                // IncludeException below. A literal -1 is indistinguishable from no duration.
                this.durationMinutes = int.Parse(value);
            }
            catch(Exception) {
                throw new IncludeException(keywordName, "Duration is specifed as number " +
                   "of minutes a feed may be cached before it is refreshed, '" + value +
                   "' does not represent minutes.", this.node);
            }
        }
        else if(name.Equals("file")) {
            fileExpr = new ExpressionValue(value, this.node);
        }
        else if(name.Equals("key")) {
            keyExpr = new ExpressionValue(value, this.node);
        }
        else if(name.Equals("update")) {
            updateExpr = new ExpressionValue(value, this.node);
        }
        else if(name.Equals("priority")) {
            // Lower-casing makes the check case-insensitive, so "High" and "HIGH" both pass. Both
            // spellings of notremovable are accepted and stored as given.
            value = value.ToLower();
            if(!value.Equals("low") && !value.Equals("belownormal") && !value.Equals("normal") &&
                !value.Equals("abovenormal") && !value.Equals("high") && !value.Equals("notremoveable") &&
                !value.Equals("notremovable")) {
                throw new IncludeException(keywordName, "Cache priority must be one of the " +
                    "following: Low, BelowNormal, Normal, AboveNormal, High, NotRemovable.", this.node);
            }
            this.priority = value;
        }
        else if(name.Equals("dependency")) {
            dependencyExpr = new ExpressionValue(value, this.node);
        }
        else if(name.StartsWith("recursedep")) {
            recurseDepExpr = new ExpressionValue(value, this.node);
        }
        else if(name.Equals("format")) {
            value = value.ToLower();
            if(value.Equals("rss")) {
                this.format = 0;
            }
            else {
                throw new IncludeException(keywordName, "Format must be one of the following: " + "Rss.", this.node);
            }
        }
        else if(name.Equals("table")) {
            tableName = value;
        }
        else {
            throw new IncludeException(keywordName, "Unknown attribute " + name + ".", this.node);
        }
    }

    // A file cache needs a duration or a dependency. A keyed cache is exempt because ApplyCache
    // never reads timestamps for it.
    if(this.durationMinutes == -1 && dependencyExpr == null && fileExpr != null) {
        throw new IncludeException(GetKeywordName(), "The 'duration' (in minutes) or dependency must be " +
         "specified to use the file cache.", this.node);
    }

    // This guarantees that fileExpr is non-null whenever ApplyCache reaches the file path.
    if(fileExpr == null && keyExpr == null) {
        throw new IncludeException(GetKeywordName(), "Either a file or a key must be specified to cache " +
            "contents.", this.node);
    }
}

public void Prefetch(ExecutionContext context, ValueList values) {
    if(!this.loaded) {
        if(this.filePath != null || keyName != null) {
            try {
                _ = this.filePath;
            }
            catch(Exception) {
                // ignore
            }
        }
    }
}

private void LoadFromMemory(ExecutionContext context) {
}

/// <summary>
/// Key mode takes precedence. When keyExpr is set, the file, dependency and duration settings are
/// never consulted.
/// </summary>
public void ApplyCache(ExecutionContext context) {
    if(this.sourcePath is object && (this.sourcePath.EndsWith(".rst") || this.sourcePath.EndsWith(".aspx"))) {
        if(context.SC() is object) {
            replayCached = false;
        }
    }

    if(keyExpr is object) {
        // For example, if AttributeNames.q() returned "app" and the key evaluated to "users",
        // keyName would be "app_users".
        keyName = AttributeNames.q() + "_" + keyExpr.q(context);
    // see if the cached feed is already in memory
        LoadFromMemory(context);
        return;
    }
    var fileName = fileExpr.q(context);
    this.filePath = AttributeNames.uS(context, fileName);
    var fileService = (FileService)context.St("file.service");
    // A one-element array lets IsCacheValid return the cache file's timestamp alongside its
    // boolean result.
    long[] modified = new long[1];
    if(IsCacheValid(context, modified, fileService)) {
        if(ShouldUseCache(context, fileName, modified[0])) {
            if(replayCached) {
                WriteCachedResults(context, fileService);
            } else {
                CopyCachedOutput(context, fileService);
            }
        } else {
            this.loaded = true;
        }
    } else {
        // Only raw-copy mode records a new cache on a miss. The writer is registered through fC
        // and committed later by FinishCache. An open failure is logged, and execution continues
        // uncached.
        if(replayCached == false) {
            try {
                CacheFile cacheFile = new CacheFile(this.filePath, context);
                this.cacheWriter = new CacheWriter(context.SC(), cacheFile, context);
                context.fC(this.cacheWriter);
            }
            catch(Exception e) {
                context.keq.O("Could not open the cache file " + this.filePath + ".", e);
            }
        }
    }
}

/// <summary>
/// Returns false at the first failing test, in this order: the update expression, an unreadable
/// cache timestamp, then a script not older than the cache. After those, a dependency list decides
/// alone when present; otherwise the duration window decides.
/// </summary>
private bool IsCacheValid(ExecutionContext context, long[] modified, FileService fileService) {
    if(this.updateExpr is object) {
        string update = this.updateExpr.q(context);
        if(StringHelper2.q(update, "true")) {
            return false;
        }
    }
    try {
        modified[0] = fileService.ZI(this.filePath);
    }
    catch(Exception) {
        // A missing or unreadable cache file counts as a miss, not an error.
        return false;
    }
    var sourceInfo = new FileInfoReader(this.sourcePath);
    // Equal timestamps also miss.
    if(sourceInfo.t() >= modified[0]) {
        return false;
    }
    if(dependencyExpr is object) {
        string dependencies = dependencyExpr.q(context);
        if(StringUtil.aYV(dependencies)) {
            throw new EvaluationException(GetKeywordName(), "The dependency list should not be empty.");
        }
        bool recurse = recurseDepExpr is object && StringUtil.SO(recurseDepExpr.q(context), false);
        return !IsDependencyModified(modified[0], dependencies, recurse, fileService);
    }
    // A cache timestamp later than BufferUtils.aSa() is treated as stale. Otherwise the age must
    // be under durationMinutes * 60000. For 30 minutes the limit is 1,800,000, so an age of
    // 1,799,999 hits and 1,800,000 misses.
    if(modified[0] <= BufferUtils.aSa()) {
        return BufferUtils.aSa() - modified[0] < durationMinutes * 60 * 1000;
    }
    return false;
}

private bool IsDependencyModified(long modified, string dependencies, bool recurse, FileService fileService) {
    // The list is split on commas, and the first path newer than the cache makes the result true.
    var paths = AttributeNames.ua(dependencies, ",");
    for(int index = 0; index < paths.H(); index++) {
        var path = (string)paths.H(index);
        try {
            if(fileService is DirectoryFileService) {
                if(IsDirectoryModified(modified, path, recurse, (DirectoryFileService)(object)fileService)) {
                    return true;
                }
            } else {
                if(recurse) {
                    throw new EvaluationException(GetKeywordName(), "File service does not support Recurse Dependency mode. " +
                        fileService.ToString());
                }
                if(fileService.ZI(path) > modified) {
                    return true;
                }
            }
        } catch (Exception error) {
            throw new EvaluationException(GetKeywordName(), "Could not check the last modified time for the dependency: " + path +
                    ". The error was " + ErrorFormatter.A(error));
        }
    }
    return false;
}

/// <summary>
/// The folder's own timestamp is checked first. Its entries are listed only when gM reports it as
/// "dir".
/// </summary>
private bool IsDirectoryModified(long modified, string path, bool recurse, DirectoryFileService fileService) {
    if(fileService.ZI(path) > modified) {
        return true;
    }
    if(StringUtil.fL(fileService.gM(path, ""), "dir")) {
        var entries = fileService.pc(path, "*", "");
        for(int index = 0; entries is object && index < entries.Length; index++) {
            string entryPath = entries[index].W;
            // Without recurse, subdirectory entries are skipped entirely, including their own
            // timestamps. Only plain files directly inside path are compared.
            if(StringUtil.fL(fileService.gM(entryPath, ""), "dir")) {
                if(recurse && IsDirectoryModified(modified, entryPath, recurse, fileService)) {
                    return true;
                }
            } else {
                if(fileService.ZI(entryPath) > modified) {
                    return true;
                }
            }
        }
    }
    return false;
}

private void CopyCachedOutput(ExecutionContext context, FileService fileService) {
    ReadableStream stream = null;
    // The cache file is streamed in 204,800-byte chunks until m returns -1.
    var buffer = new byte[200 * 1024];
    var count = 0;
    try {
        stream = (ReadableStream)fileService.Tb(this.filePath, "r", false);
        while((count = stream.m(buffer)) != -1) {
            context.SC().L(buffer, 0, count);
        }
        // loaded is set only after the whole file has been copied. Any exception returns with
        // loaded still false.
        this.loaded = true;
        return;
    }
    catch(Exception) {
        // empty
        return;
    } finally {
        if(stream is object) {
            try {
                stream.aMw();
            }
            catch(Exception) {
                // empty
            }
        }
    }
}

private void WriteCachedResults(ExecutionContext context, FileService fileService) {
    ReadableStream stream = null;
    var resultWriter = new ResultWriter(context);
    try {
        var buffer = new byte[200 * 1024];
        var count = 0;
        stream = (ReadableStream)fileService.Tb(this.filePath, "r", false);
        while((count = stream.m(buffer)) != -1) {
            // Unlike CopyCachedOutput, each chunk is passed through BufferUtil.A to the
            // ResultWriter instead of to context.SC().
            resultWriter.y(BufferUtil.A(buffer, 0, count));
        }
        this.loaded = true;
        return;
    }
    catch(Exception) {
        // empty
        return;
    } finally {
        if(stream is object) {
            try {
                stream.aMw();
            }
            catch(Exception) {
                // empty
            }
        }
    }
}

private bool ShouldUseCache(ExecutionContext context, string fileName, long modified) {
    return true;
}

public bool IsLoaded() {
    return this.loaded;
}

public void FinishCache(ExecutionContext context, Exception e) {
    try {
        // A non-null e skips the commit. Write errors are logged, not rethrown.
        if(cacheWriter is object && e is null) {
            cacheWriter.A();
        }
    }
    catch(Exception error) {
        context.keq.O("Could not write to the cache.", error);
    }
}

public string GetKeywordName() {
    return keywordName;
}

public void CompileNode(CodeWriter writer) {
    // CSharpWriter targets always end in CompileCSharp's EvaluationException. Other writers
    // receive the keyword name through aSQ.
    if(writer is CSharpWriter) {
        CompileCSharp((CSharpWriter)writer);
    } else {
        writer.aSQ(GetKeywordName());
    }
}

private void CompileCSharp(CSharpWriter writer) {
    throw new EvaluationException(GetKeywordName(), "RSBCacheKeyWord only should be compiled via RSBRootKeyWord.");
}

public string Evaluate(CodeWriter writer) {
    if(writer is CSharpWriter) {
        return EvaluateCSharp((CSharpWriter)writer);
    } else {
        writer.aSQ(GetKeywordName());
        return null;
    }
}

private string EvaluateCSharp(CSharpWriter writer) {
    if(node is object) {
        writer.aSb(node).O();
    }

    // Every parsed setting is handed to writer.H, with format as its number and the literal
    // getFileBeingParsed() text, and writer.F runs before the result is returned.
    string result = writer.H("RSBCacheKeyWord", GetKeywordName(), durationMinutes, fileExpr, keyExpr, priority, dependencyExpr, recurseDepExpr, format, tableName, updateExpr, "getFileBeingParsed()" );
    writer.F();
    return result;
}

public void SetSourcePath(string path) {
    // Replacing the path changes both the raw-copy decision and the timestamp the cache must be
    // newer than.
    this.sourcePath = path;
}
}
}
