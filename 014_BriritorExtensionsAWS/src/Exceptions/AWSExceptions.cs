/*
 * Declares exception types for the AWS extension so callers can catch specific failures by type.
 * Each one derives directly from System.Exception and adds no members. Each offers a message
 * constructor and a message-plus-inner-exception constructor, and CertificateException also has a
 * parameterless one. Any detail must travel in the message or the inner exception.
 */
using System;

namespace Briritor.Extensions.AWS.Exceptions {
    /// <summary>
    /// This is a sibling of every other type here, not a subclass of AWSServiceException, so a
    /// handler that catches AWSServiceException will not receive it.
    /// </summary>
    public class AWSDBInstanceNotFoundException : Exception {
        public AWSDBInstanceNotFoundException(string message) : base(message) {
        }

        /// <summary>
        /// Passing the caught error as innerException keeps its type and stack trace reachable
        /// through InnerException.
        /// </summary>
        public AWSDBInstanceNotFoundException(string message, Exception innerException) : base(message, innerException) {
        }
    }

    /// <summary>
    /// It has no properties of its own, so any resource identifier must be written into the message
    /// text.
    /// </summary>
    public class AWSElastiCacheListTagsForResourceException : Exception {
        public AWSElastiCacheListTagsForResourceException(string message) : base(message) {
        }

        public AWSElastiCacheListTagsForResourceException(string message, Exception innerException) : base(message, innerException) {
        }
    }

    public class AWSEncryptionNotFoundException : Exception {
        public AWSEncryptionNotFoundException(string message) : base(message) {
        }

        public AWSEncryptionNotFoundException(string message, Exception innerException) : base(message, innerException) {
        }
    }

    /// <summary>
    /// The access-key, credentials and secret-key types are unrelated to one another, so each needs
    /// its own catch clause or a catch of Exception.
    /// </summary>
    public class AWSInvalidAccessKeyException : Exception {
        public AWSInvalidAccessKeyException(string message) : base(message) {
        }

        public AWSInvalidAccessKeyException(string message, Exception innerException) : base(message, innerException) {
        }
    }

    public class AWSInvalidCredentialsException : Exception {
        public AWSInvalidCredentialsException(string message) : base(message) {
        }

        public AWSInvalidCredentialsException(string message, Exception innerException) : base(message, innerException) {
        }
    }

    public class AWSInvalidSecretKeyException : Exception {
        public AWSInvalidSecretKeyException(string message) : base(message) {
        }

        public AWSInvalidSecretKeyException(string message, Exception innerException) : base(message, innerException) {
        }
    }

    public class AWSPubAccessBlockConfigNotFoundException : Exception {
        public AWSPubAccessBlockConfigNotFoundException(string message) : base(message) {
        }

        public AWSPubAccessBlockConfigNotFoundException(string message, Exception innerException) : base(message, innerException) {
        }
    }

    public class AWSRegionNotSupportedException : Exception {
        public AWSRegionNotSupportedException(string message) : base(message) {
        }

        public AWSRegionNotSupportedException(string message, Exception innerException) : base(message, innerException) {
        }
    }

    /// <summary>
    /// Despite its general name, no other type in this file derives from it.
    /// </summary>
    public class AWSServiceException : Exception {
        public AWSServiceException(string message) : base(message) {
        }

        public AWSServiceException(string message, Exception innerException) : base(message, innerException) {
        }
    }

    public class AWSTagsNotFoundException : Exception {
        public AWSTagsNotFoundException(string message) : base(message) {
        }

        public AWSTagsNotFoundException(string message, Exception innerException) : base(message, innerException) {
        }
    }

    /// <summary>
    /// It carries no retry delay or attempt count, so a caller that retries must choose the wait
    /// itself.
    /// </summary>
    public class AWSThrottlingException : Exception {
        public AWSThrottlingException(string message) : base(message) {
        }

        public AWSThrottlingException(string message, Exception innerException) : base(message, innerException) {
        }
    }

    public class CertificateException : Exception {
        /// <summary>
        /// This is the only parameterless constructor in the file, and it leaves Message at the
        /// runtime's default text.
        /// </summary>
        public CertificateException() : base() {
        }

        public CertificateException(string message) : base(message) {
        }

        public CertificateException(string message, Exception innerException) : base(message, innerException) {
        }
    }
}
