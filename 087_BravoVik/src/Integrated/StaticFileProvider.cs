/*
 * Resolves a runtime sub-path to a file. First it asks the runtime path manager whether the path
 * names an icon, and if so looks it up in the model source's icon manager, returning it from
 * memory. Otherwise it maps the same segments onto the configured runtime folder on disk. It only
 * returns a physical file that exists and lies inside that folder. Every other case yields a
 * not-found result for the requested path.
 */
using QuanoLix;
using QuanoLix.Logging;
using AlfaCore.Infrastructure;
using PrideRen.Infrastructure;
using MibeNor;
using MibeNor.Factories;
using MibeNor.Model.Configuration;
using BravoVik.Model;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.FileProviders.Physical;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace BravoVik.Integrated
{
    [SuppressMessage("Naming", "CA1708:标识符应留有大小写", Justification = "<挂起>")]
    internal class StaticFileProvider : IModelSourceFileProvider
    {
        private readonly ILogger _logger;
        private readonly AlfaModelSourceUtils _msUtils;
        private readonly IOptions<BriritorPresentationSessionServiceOptions> _presentationSessionServiceOptions;
        private readonly IRuntimePathManager _runtimePathManager;

        public StaticFileProvider(IBriritorLoggerFactory loggerFactory, AlfaModelSourceUtils msUtils, IOptions<BriritorPresentationSessionServiceOptions> presentationSessionServiceOptions, IRuntimePathManager runtimePathManager)
        {
            _logger = loggerFactory.CreateLogger<StaticFileProvider>(QuanoLix.LogSubjects.Model);
            _msUtils = msUtils;
            _presentationSessionServiceOptions = presentationSessionServiceOptions;
            _runtimePathManager = runtimePathManager;
        }

        public IFileInfo GetBriritorRuntimeFileInfo(string aRuntimeSubPath)
        {
            if (string.IsNullOrEmpty(aRuntimeSubPath))
            {
                return new NotFoundFileInfo(aRuntimeSubPath);
            }

            // Empty segments are dropped, so "images//SmallIcons/a.png" and
            // "/images/SmallIcons/a.png" both give the three segments images, SmallIcons, a.png.
            var segs = aRuntimeSubPath.Split('/', StringSplitOptions.RemoveEmptyEntries);

            // The path manager reads the segments as an icon name and type; a null name means the
            // path is not an icon and goes straight to the disk lookup.
            var (name, iconType) = _runtimePathManager.GetIconInfoFromRelativePath(segs);


            //Try search icon in TorlafenModelSource.IconManager.GetIcon('icon general name', 'icon type')
            if (name is not null && iconType != AlfaIconType.HelpContentImage)
            {
                // Help-content images never come from the icon manager; they always fall through
                // to the physical folder.
                var icon = _msUtils.ModelSource.IconManager.GetIcon(name, iconType);

                if (icon is not null)
                {
                    return new InMemoryFileInfo(icon);
                }
            }

            // The root is made absolute and has no trailing separator, so the prefix check below
            // adds exactly one separator.
            var root = Path.TrimEndingDirectorySeparator(Path.GetFullPath(_presentationSessionServiceOptions.Value.runtimeFolderPhysicalPath));
            // GetFullPath collapses any ".." segments, so the containment check compares the path
            // that would really be opened.
            var file = new FileInfo(Path.GetFullPath(Path.Join(root, Path.Join(segs))));

            // With root "/rt", the sub-path "../etc/x" resolves to "/etc/x" and is refused. A
            // sibling folder "/rt2/x" fails too, because the prefix tested is "/rt/". The root
            // itself also never matches.
            if (!file.FullName.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.Ordinal))
            {
                return new NotFoundFileInfo(aRuntimeSubPath);
            }

            if (file.Exists)
            {
                return new PhysicalFileInfo(file);
            }

            return new NotFoundFileInfo(aRuntimeSubPath);
        }
    }
}
