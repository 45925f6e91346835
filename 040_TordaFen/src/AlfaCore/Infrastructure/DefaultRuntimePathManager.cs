/*
 * Builds the virtual paths of runtime files, joined with '/', and their physical paths, mostly
 * joined with '\'. The roots come from two option sets: the short-term and long-term virtual roots
 * from the runtime options, and the runtime folder with its virtual root from the presentation
 * options. A static table maps each gallery icon type to a subfolder of the images folder, and a
 * reverse table maps folder names back to types when a relative path is parsed. Original and
 * help-content images take their extension from a locked name-to-extension cache, filled through
 * AddToOriginalImagesFileExtentionsHash.
 */
using QuanoLix;
using Microsoft.Extensions.Options;
using MibeNor.Model.Configuration;
using System.IO;
using System.Collections.Generic;
using System;

namespace AlfaCore.Infrastructure
{
	public class DefaultRuntimePathManager : IRuntimePathManager
	{
		private readonly IOptions<BriritorPresentationSessionServiceOptions> _presentationServerOptions;
		private readonly IOptions<BriritorRuntimeOptions> _runtimeOptions;
		/// <summary>
		/// Maps an original image name to its stored extension. It lives in a singleton, so every
		/// access locks it.
		/// </summary>
		private readonly Dictionary<string, string> _originalImagesExtensions = new Dictionary<string, string>();
		

		private const string SysImagesFolderName = "img";
		private const string ImagesFolderName = "images";
		private const string TmpFolderName = "tmp";
		private const string SmallIconsFolderName = "SmallIcons";
		private const string LargeIconsFolderName = "LargeIcons";
		private const string FreeIconsFolderName = "FreeIcons";
		private const string OriginalImagesFolderName = "OriginalImages";
		private const string HelpContentImagesFolderName = "HelpContentImages";
		private const string GPPicturesFolderName = "GPIcons";
		private const string SVGPicturesFolderName = "SVGIcon";
		private const string SolutionGuideFolderName = "SOLUTION_GUIDE";
		private const string SvgSystemIconsFolder = "SVG";
		private const string SVG_FILE_EXTENSION = ".svg";

		/// <summary>
		/// The short-term root prefixes the runtime-file paths; the long-term root prefixes only
		/// the system image paths under img.
		/// </summary>
		private string _virtualRootBase => _runtimeOptions.Value.ShortTermStorageVirtualRoot;
		private string _virtualStaticRootBase => _runtimeOptions.Value.LongTermStorageVirtualRoot;

		public DefaultRuntimePathManager(IOptions<BriritorPresentationSessionServiceOptions> presentationServerOptions, IOptions<BriritorRuntimeOptions> runtimeOptions)
		{
			_presentationServerOptions = presentationServerOptions;
			_runtimeOptions = runtimeOptions;
		}

		string IRuntimePathManager.GetGalleryIconVirtualPath(string anIconName, AlfaIconType aType)
		{
			// A blank name yields null before the type lookup runs.
			if (string.IsNullOrWhiteSpace(anIconName))
			{
				return null;
			}


			// The indexer throws for a type with no table entry. An empty folder name sends the
			// icon to the system image path instead.
			string folderName = _iconTypeToFolderNameMap[aType];
			bool includesExtension = Path.HasExtension(anIconName);
			string fileExtension;
			if (string.IsNullOrEmpty(folderName))
			{
				// system icon, e.g. flag
				string extendedIconName = includesExtension ? anIconName : anIconName + ".png";
				// Example: "de" becomes "<long-term root>/img/de.png". A name that already carries
				// an extension is kept as given.
				return GetSystemIconVirtualPathInternal(extendedIconName);
			}

			switch (aType)
			{
				case AlfaIconType.OriginalImage:
				case AlfaIconType.HelpContentImage:
					// The cached extension replaces the .png default. An unregistered name gets an
					// empty extension, so the path ends with the bare name.
					fileExtension = GetOriginalImageFileExtentions(anIconName);
					break;
				default:
					// A name that already has an extension is used as is; otherwise .png is
					// appended.
					fileExtension = includesExtension ? string.Empty : ".png";
					break;
			}

			// This runs after the switch, so an SVG icon without an extension gets .svg instead of
			// the .png default.
			if (!includesExtension && aType == AlfaIconType.SVG)
			{
				fileExtension = SVG_FILE_EXTENSION;
			}

			// Example: "arrow" with type Small gives "<short-term root>/<runtime files
			// root>/images/SmallIcons/arrow.png".
			return string.Join('/', _virtualRootBase, _presentationServerOptions.Value.runtimeFilesVirtualRoot, ImagesFolderName, folderName, anIconName + fileExtension);

		}

		string IRuntimePathManager.GetGalleryIconPhysicalPath(string anIconName, AlfaIconType aType)
		{
			string folderName = _iconTypeToFolderNameMap[aType];
			// Unlike the virtual path, there is no blank-name check and no test for an existing
			// extension. System icons and every type other than the two cached ones get ".png"
			// appended, and the system icon path is relative ("img\name.png") rather than placed
			// under the runtime folder.
			if (string.IsNullOrEmpty(folderName))
			{
				// system icon, e.g. flag
				return string.Join('\\',SysImagesFolderName, anIconName + ".png");
			}

			string fileExtension;
			switch (aType)
			{
				case AlfaIconType.OriginalImage:
				case AlfaIconType.HelpContentImage:
					fileExtension = GetOriginalImageFileExtentions(anIconName);
					break;
				default:
					fileExtension = ".png";
					break;
			}
			return string.Join('\\', _presentationServerOptions.Value.runtimeFolderPhysicalPath, ImagesFolderName, folderName, anIconName + fileExtension);
		}

		string IRuntimePathManager.GetRuntimeFolderPhysicalPath()
		{
			// The trailing backslash lets callers append a file name directly.
			return _presentationServerOptions.Value.runtimeFolderPhysicalPath + "\\";
		}

		string IRuntimePathManager.GetRuntimeFolderVirtualPath()
		{
			// The trailing empty element adds a closing slash: "<short-term root>/<runtime files
			// root>/". Several folder getters below use the same pattern.
			return string.Join('/', _virtualRootBase, _presentationServerOptions.Value.runtimeFilesVirtualRoot, string.Empty);
		}

		string IRuntimePathManager.GetSystemIconVirtualPath(string anIconFileName)
		{
			return GetSystemIconVirtualPathInternal(anIconFileName);
		}

		private string GetSystemIconVirtualPathInternal(string anIconFileName)
		{
			string extension = Path.GetExtension(anIconFileName);
			// Path.GetExtension keeps the dot, and lowering the case makes the test
			// case-insensitive. A name that already contains a slash keeps its own subfolder.
			// Example: "check.SVG" becomes "<long-term root>/img/SVG/check.SVG".
			if (SVG_FILE_EXTENSION.Equals(extension.ToLowerInvariant()) && !anIconFileName.Contains('/'))
			{
				anIconFileName = $"{SvgSystemIconsFolder}/{anIconFileName}";
			}

			return string.Join('/', _virtualStaticRootBase, SysImagesFolderName, anIconFileName);
		}

		private string getTempFilePhysicalPathInternal(string aFileName)
		{
			// This joins with the platform separator, unlike the backslash used by the other
			// physical paths here.
			return string.Join(Path.DirectorySeparatorChar, _presentationServerOptions.Value.runtimeFolderPhysicalPath, TmpFolderName, aFileName);
		}

		string IRuntimePathManager.GetTempFolderPhysicalPath()
		{
			// An empty file name leaves a trailing separator, which yields the folder path itself.
			return getTempFilePhysicalPathInternal(string.Empty);
		}

		private string getTempFileVirtualPathInternal(string aFileName)
		{
			return string.Join('/', _virtualRootBase, _presentationServerOptions.Value.runtimeFilesVirtualRoot, TmpFolderName, aFileName);
		}

		string IRuntimePathManager.GetTempFolderVirtualPath()
		{
			return getTempFileVirtualPathInternal(string.Empty);
		}

		public string GetTempFileVirtualPath(string aFileName)
		{
			return getTempFileVirtualPathInternal(aFileName);
		}

		public string GetTempFilePhysicalPath(string aFileName) 
		{
			return getTempFilePhysicalPathInternal(aFileName);
		}

		void IRuntimePathManager.ClearOriginalImagesFileExtentionsHash()
		{
			// After clearing, every original and help-content image resolves to an empty extension
			// until its name is registered again.
			lock (_originalImagesExtensions)
			{
				_originalImagesExtensions.Clear();
			}
		}
		/// <summary>
		/// Returns the registered extension, or an empty string for an unregistered name or a name
		/// registered with null. The lookup uses the dictionary's default case-sensitive ordinal
		/// comparison.
		/// </summary>
		public string GetOriginalImageFileExtentions(string anImageName)
		{
			lock (_originalImagesExtensions)
			{
				if (_originalImagesExtensions.TryGetValue(anImageName, out string extension))
				{
					return extension ?? string.Empty;
				}
			}

			return string.Empty;
		}
		/// <summary>
		/// Help-content images share the original-images cache, so a name has one extension across
		/// both folders.
		/// </summary>
		public string GetHelpContentImageFileExtentions(string anImageName)
		{
			return GetOriginalImageFileExtentions(anImageName);
		}
		void IRuntimePathManager.AddToOriginalImagesFileExtentionsHash(string aName, string anExtention)
		{
			lock (_originalImagesExtensions)
			{
				// The first registration of a name wins. Later extensions for that name are
				// ignored until the cache is cleared.
				if (!_originalImagesExtensions.ContainsKey(aName))
				{
					_originalImagesExtensions.Add(aName, anExtention);
				}
			}
		}

		string IRuntimePathManager.GetGPPicturesVirtualFolderPath()
		{
			return string.Join('/', _virtualRootBase, _presentationServerOptions.Value.runtimeFilesVirtualRoot, ImagesFolderName, GPPicturesFolderName, string.Empty);
		}

		string IRuntimePathManager.GetOriginalImageFileExtentions(string anImageName)
		{
			return GetOriginalImageFileExtentions(anImageName);
		}

		string IRuntimePathManager.GetRuntimeImagesVirtualPath()
		{
			return string.Join('/', _virtualRootBase, _presentationServerOptions.Value.runtimeFilesVirtualRoot, ImagesFolderName, string.Empty);
		}

		/// <summary>
		/// Used by the virtual folder getters below. Each result ends with a slash from the empty
		/// last element.
		/// </summary>
		private string getIconsFolderVirtualPath(string anIconsSubfolder)
		{
			return string.Join('/', _virtualRootBase, _presentationServerOptions.Value.runtimeFilesVirtualRoot, ImagesFolderName, anIconsSubfolder, string.Empty);
		}

		string IRuntimePathManager.GetSmallIconsVirtualFolderPath()
		{
			return getIconsFolderVirtualPath(SmallIconsFolderName);
		}

		string IRuntimePathManager.GetLargeIconsVirtualFolderPath()
		{
			return getIconsFolderVirtualPath(LargeIconsFolderName);
		}

		string IRuntimePathManager.GetFreeIconsVirtualFolderPath()
		{
			return getIconsFolderVirtualPath(FreeIconsFolderName);
		}

		string IRuntimePathManager.GetOriginalImagesVirtualFolderPath()
		{
			return getIconsFolderVirtualPath(OriginalImagesFolderName);
		}

		string IRuntimePathManager.GetSystemImagesVirtualFolderPath()
		{
			return string.Join('/', _virtualStaticRootBase, SysImagesFolderName, string.Empty);
		}

		/// <summary>
		/// Physical counterpart of the folder getter above, giving "&lt;runtime
		/// folder&gt;\images\&lt;subfolder&gt;\".
		/// </summary>
		private string getIconsFolderPhysicalPath(string anIconsSubfolder)
		{
			return string.Join('\\', _presentationServerOptions.Value.runtimeFolderPhysicalPath, ImagesFolderName, anIconsSubfolder, string.Empty);
		}

		string IRuntimePathManager.GetSmallIconsPhysicalFolderPath()
		{
			return getIconsFolderPhysicalPath(SmallIconsFolderName);
		}

		string IRuntimePathManager.GetLargeIconsPhysicalFolderPath()
		{
			return getIconsFolderPhysicalPath(LargeIconsFolderName);
		}

		string IRuntimePathManager.GetFreeIconsPhysicalFolderPath()
		{
			return getIconsFolderPhysicalPath(FreeIconsFolderName);
		}

		string IRuntimePathManager.GetOriginalImagesPhysicalFolderPath()
		{
			return getIconsFolderPhysicalPath(OriginalImagesFolderName);
		}

		string IRuntimePathManager.GetGPPicturesPhysicalFolderPath()
		{
			return getIconsFolderPhysicalPath(GPPicturesFolderName);
		}

		string IRuntimePathManager.GetSVGImagesPhysicalFolderPath()
		{
			return getIconsFolderPhysicalPath(SVGPicturesFolderName);
		}

		string IRuntimePathManager.GetSolutionGuideVirtualPath()
		{
			// The solution guide folder sits inside tmp, so it is removed whenever that temp
			// folder is deleted.
			return string.Join('/', _virtualRootBase, _presentationServerOptions.Value.runtimeFilesVirtualRoot, TmpFolderName, SolutionGuideFolderName, string.Empty);
		}

		string IRuntimePathManager.GetSolutionGuidePhysicalFolderPath()
		{
			return string.Join('\\', _presentationServerOptions.Value.runtimeFolderPhysicalPath, TmpFolderName, SolutionGuideFolderName, string.Empty);
		}

		(string, AlfaIconType) IRuntimePathManager.GetIconInfoFromRelativePath(string[] aFilePathParts)
		{
			// Only three parts are accepted: "images", a folder and a file name, with both folder
			// checks ignoring case. System and emoji types have no entry in the reverse table, so
			// their folders come back Unknown.
			if (aFilePathParts.Length != 3 || 
				!ImagesFolderName.Equals(aFilePathParts[0], StringComparison.OrdinalIgnoreCase) ||
				!_folderNameToIconTypeMap.TryGetValue(aFilePathParts[1], out AlfaIconType aType))
			{
				return (null, AlfaIconType.Unknown);
			}

			string fileName = aFilePathParts[2];
			string fileExtension = Path.GetExtension(fileName);

			if (aType == AlfaIconType.SVG) //.svg as sole SVG extension
			{
				if (!SVG_FILE_EXTENSION.Equals(fileExtension, StringComparison.OrdinalIgnoreCase))
				{
					return (null, AlfaIconType.Unknown);
				}
				// Example: "logo.svg" gives ("logo", SVG). The extension is stripped by length, so
				// the name keeps its casing.
				return (fileName.Substring(0, fileName.Length - fileExtension.Length), aType);
			}

			switch (aType)
			{
				case AlfaIconType.OriginalImage:
				case AlfaIconType.HelpContentImage:
					// The cached extension must equal the file's own extension, dot included,
					// ignoring case, so stored extensions must carry the leading dot that
					// Path.GetExtension returns. A file with no extension and an unregistered name
					// both give empty strings, and so they match.
					string nameVariant = fileName.Substring(0, fileName.Length - fileExtension.Length);
					if (fileExtension.Equals(GetOriginalImageFileExtentions(nameVariant), StringComparison.OrdinalIgnoreCase))
					{
						return aType == AlfaIconType.OriginalImage 
							? (nameVariant, AlfaIconType.OriginalImage) 
							: (nameVariant, AlfaIconType.HelpContentImage);
					}
					return (null, AlfaIconType.Unknown);

				default:
					// Other types accept only .png. Example: ["Images", "smallicons", "arrow.PNG"]
					// gives ("arrow", Small).
					if (".png".Equals(fileExtension, StringComparison.OrdinalIgnoreCase))
					{
						return (fileName.Substring(0, fileName.Length - fileExtension.Length), aType);
					}
					return (null, AlfaIconType.Unknown);
			}
		}

		/// <summary>
		/// An empty string marks types served from the system image folder rather than a gallery
		/// subfolder; both the virtual and physical lookups branch on it.
		/// </summary>
		static Dictionary<AlfaIconType, string> _iconTypeToFolderNameMap = new Dictionary<AlfaIconType, string>
		{
			{ AlfaIconType.Small, SmallIconsFolderName},
			{ AlfaIconType.Large, LargeIconsFolderName},
			{ AlfaIconType.Free, FreeIconsFolderName},
			{ AlfaIconType.OriginalImage, OriginalImagesFolderName},
			{ AlfaIconType.SVG, SVGPicturesFolderName},
			{ AlfaIconType.Emoji, string.Empty},
			{ AlfaIconType.HelpContentImage, HelpContentImagesFolderName},
			// the system pictures, e.g. the designers' tree pictures (the explorer nodes' default
			// type), ship with the program
			{ AlfaIconType.System, string.Empty},
			{AlfaIconType.Unknown, string.Empty }
		};

		/// <summary>
		/// This is the reverse of the table above, for gallery folders only. It ignores case, so
		/// parsed paths match whatever their casing.
		/// </summary>
		static Dictionary<string, AlfaIconType> _folderNameToIconTypeMap = new Dictionary<string, AlfaIconType>(StringComparer.OrdinalIgnoreCase)
		{
			{SmallIconsFolderName, AlfaIconType.Small },
			{LargeIconsFolderName, AlfaIconType.Large},
			{FreeIconsFolderName, AlfaIconType.Free },
			{OriginalImagesFolderName, AlfaIconType.OriginalImage },
			{SVGPicturesFolderName, AlfaIconType.SVG },
			{HelpContentImagesFolderName, AlfaIconType.HelpContentImage }
		};
	}
}
