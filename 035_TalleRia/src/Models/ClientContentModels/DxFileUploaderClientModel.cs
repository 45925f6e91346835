/*
 * Settings bag for a file uploader. It groups file filtering (Accept, AllowedFileExtensions,
 * MinFileSize, MaxFileSize), upload transport (UploadUrl, UploadMethod, UploadHeaders,
 * UploadCustomData, ChunkSize, UploadMode), user-facing message texts, and the usual state and
 * layout flags. No property has an initializer and no constructor is declared, so every property
 * starts null except Multiple, which starts false. Nothing here checks that MinFileSize is below
 * MaxFileSize or that UploadMode holds one of the UploadModeType constants.
 */
using TalleRia.Models.ClientContentModels;
using TalleRia.Models.ClientContentModels.DxCommon;
using System.Collections.Generic;

namespace TalleRia.Models.ClientContentModels {

    public class DxFileUploaderClientModel {

        /// <summary>
        /// These are the expected values for UploadMode, but the property itself is a free string.
        /// </summary>
        public static class UploadModeType {
            public const string Instantly = "instantly";
            public const string UseButtons = "useButtons";
            public const string UseForm = "useForm";
        }

        public string Accept {
            get;
            set;
        }
        public string AccessKey {
            get;
            set;
        }
        public bool? ActiveStateEnabled {
            get;
            set;
        }
        /// <summary>
        /// AllowedFileExtensions is an array rather than a list, so its length is fixed once
        /// assigned. Null leaves no extension list set.
        /// </summary>
        public string[] AllowedFileExtensions {
            get;
            set;
        }
        public bool? AllowCanceling {
            get;
            set;
        }
        /// <summary>
        /// ChunkSize, MaxFileSize, MinFileSize and Progress use long?, so values beyond int range
        /// fit and an unset value stays null.
        /// </summary>
        public long? ChunkSize {
            get;
            set;
        }
        public string DialogTrigger {
            get;
            set;
        }
        public bool? Disabled {
            get;
            set;
        }
        public string DropZone {
            get;
            set;
        }
        public IDictionary<string, string> ElementAttr {
            get;
            set;
        }
        public bool? FocusStateEnabled {
            get;
            set;
        }
        public string Height {
            get;
            set;
        }
        public string Hint {
            get;
            set;
        }
        public bool? HoverStateEnabled {
            get;
            set;
        }
        public IDictionary<string, string> InputAttr {
            get;
            set;
        }
        /// <summary>
        /// There is one message property per failure case: wrong extension, too large and too small
        /// here, plus aborted and failed uploads further down.
        /// </summary>
        public string InvalidFileExtensionMessage {
            get;
            set;
        }
        public string InvalidMaxFileSizeMessage {
            get;
            set;
        }
        public string InvalidMinFileSizeMessage {
            get;
            set;
        }
        public bool? IsValid {
            get;
            set;
        }
        public string LabelText {
            get;
            set;
        }
        public long? MaxFileSize {
            get;
            set;
        }
        public long? MinFileSize {
            get;
            set;
        }
        /// <summary>
        /// Multiple is a plain bool, unlike the nullable flags around it, so it always has a value
        /// and is false unless set.
        /// </summary>
        public bool Multiple {
            get;
            set;
        }
        public string Name {
            get;
            set;
        }
        public long? Progress {
            get;
            set;
        }
        public bool? ReadOnly {
            get;
            set;
        }
        public string ReadyToUploadMessage {
            get;
            set;
        }
        public bool? RtlEnabled {
            get;
            set;
        }
        public string SelectButtonText {
            get;
            set;
        }
        public bool? ShowFileList {
            get;
            set;
        }
        public int? TabIndex {
            get;
            set;
        }
        public string UploadAbortedMessage {
            get;
            set;
        }
        public string UploadButtonText {
            get;
            set;
        }
        /// <summary>
        /// UploadCustomData and UploadHeaders are string-to-string maps, so the caller must convert
        /// any non-string value to text before adding it.
        /// </summary>
        public IDictionary<string, string> UploadCustomData {
            get;
            set;
        }
        public string UploadedMessage {
            get;
            set;
        }
        public string UploadFailedMessage {
            get;
            set;
        }
        public IDictionary<string, string> UploadHeaders {
            get;
            set;
        }
        public string UploadMethod {
            get;
            set;
        }
        public string UploadMode {
            get;
            set;
        }
        public string UploadUrl {
            get;
            set;
        }
        public string ValidationError {
            get;
            set;
        }
        public string ValidationStatus {
            get;
            set;
        }
        public bool? Visible {
            get;
            set;
        }
        public string Width {
            get;
            set;
        }
        /// <summary>
        /// Source is a free string property with no default, and nothing in this class reads it.
        /// </summary>
        public string Source {
            get; set;
        }
    }
}
