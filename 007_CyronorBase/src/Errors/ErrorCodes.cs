/*
 * Builds the program's numbered error exceptions. Private integer codes are keys in one static
 * dictionary, and each key maps to two resource strings: a message template and a descriptive
 * text. Each public factory picks a code and passes its arguments to one of three private helpers.
 * The helper looks the code up, fills the template with String.Format, and wraps the message, the
 * code and any inner exception in a DuException, a StandardError or an
 * InstallationCancelledException. Factories only build and return the exception; the caller must
 * throw it. ShowAllErrorNumbers reads the same dictionary to print a sorted table of codes and
 * their descriptive texts.
 */
using Cyronor.Base.Abstractions;
using Cyronor.Base.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace Cyronor.Base.Errors
{
  /// <summary>
  /// Holds no instance state: the code constants and the message dictionary are fixed once the type
  /// is initialized, and every factory reads the dictionary on each call.
  /// </summary>
  public static class ErrorCodes
  {
    /// <summary>
    /// Sits outside the numbered bands, so in the sorted table from ShowAllErrorNumbers it comes
    /// last, after 2008.
    /// </summary>
    private const int EInternalError             = 9099;
    /// <summary>
    /// The 100s cover startup, configuration, licence and BIOS failures. Declaration order is not
    /// numeric order (120 sits between 107 and 108). That does not matter, because lookups go by
    /// value and the table output sorts the keys.
    /// </summary>
    private const int EInvalidPciIdList          = 100;
    private const int ESystemNotFound            = 101;
    private const int EUpdateRequired            = 102;
    private const int EMultipleInstances         = 103;
    private const int EInvalidManufacturer       = 104;
    private const int ENoDataSourceAvailable     = 105;
    private const int EFailedToDeleteFile        = 106;
    private const int EFailedToLoadConfigFile    = 107; 
    private const int ELicenseRejected           = 120;
    private const int EFailedToQueryBios         = 108;
    private const int ENoValidBiosUpdaterFound   = 109;
    private const int EBiosUpdateFailed          = 110;
    private const int ENoProjectAvailable        = 111;
    private const int EMissingProxyUserPassword  = 112;

    /// <summary>
    /// The 200s are for packages that cannot be found.
    /// </summary>
    private const int ENoSuchPackage             = 200;
    private const int EFailedToFindDeskupdatePackage = 201;

    /// <summary>
    /// The 210s cover failed queries for systems, system details, package data, newest versions and
    /// operating systems; 216 is not assigned.
    /// </summary>
    private const int EFailedFindSystem                 = 211;
    private const int EFailedToRetrieveSystemList       = 212;
    private const int EFailedToRetrieveSystemDetails    = 213;
    private const int EFailedToRetrievePackageData      = 214;
    private const int EFailedToRetrieveNewestVersionOfDeskUpdate = 215;
    private const int EFailedQueryOperatingSystems      = 217;

    /// <summary>
    /// The 300s cover certificates, authorization, saving files and file transfer. 309 is declared
    /// before 308; only the values matter.
    /// </summary>
    private const int EInvalidServerCertificate         = 305;
    private const int EFailedToAuthorizeUser            = 306;
    private const int EFileSaveError                    = 307;
    private const int EFileTransferError                = 309;
    private const int EFileTransferException            = 308;
    /// <summary>
    /// Public, unlike most codes, so code outside this class can refer to the number directly.
    /// OperationCanceled builds its exception with it.
    /// </summary>
    public  const int EOperationCanceled                = 310;

    /// <summary>
    /// 311 to 317 are failures of lookups and downloads made against the remote server.
    /// </summary>
    private const int EFailedFindSystemFromRemote                       = 311;
    private const int EFailedToRetrieveSystemListFromRemote             = 312;
    private const int EFailedSystemNotFoundOnRemote                     = 313;
    private const int EFailedToRetrieveSelectedSystemsWithPackagesFromRemote = 314;
    private const int EFailedToRetrieveNewestVersionOfDeskUpdateFromRemote = 315;
    private const int EFailedToDownloadDeskUpdatePackageFromRemote      = 316;
    private const int EFailedToQueryBiosRemote                          = 317;

    /// <summary>
    /// Public so outside code can refer to it. The overload DownloadPackageFailure(Exception) uses
    /// this code with no arguments, while the string overload uses 331 below, whose template takes
    /// a variant id.
    /// </summary>
    public const int EDownloadPackageFailure   = 321;
    private const int EDownloadPackageFailureFormated = 331;
    /// <summary>
    /// Public like 321 and 310; IncorrectFileSize builds its exception from it with no inner
    /// exception.
    /// </summary>
    public const int EIncorrectFileSize        = 322;

    /// <summary>
    /// Connection to the authentication server; 333 below covers failing to set an access token.
    /// </summary>
    private const int ECouldNotConnectToAuthenticationServer = 323;
    private const int EAccessTokenFailedToSet                = 333;

    /// <summary>
    /// Used only by CouldNotConnectToRemoteServer, which passes no inner exception.
    /// </summary>
    private const int ECouldNotConnectToRemoteServer         = 334;

    /// <summary>
    /// Used by IncorrectProxyConfiguration, whose template receives the name of the offending
    /// field.
    /// </summary>
    private const int EErrorIncorrectProxyConfiguration      = 399;

    /// <summary>
    /// The 400s cover unknown methods, failures of launched applications and driver installation.
    /// </summary>
    private const int EUnknownMethod      = 400;
    private const int EApplicationError   = 401;
    private const int EDriverNoFileSpecified = 402;
    private const int EDriverInstallationError = 403;

    /// <summary>
    /// The 500s cover bad boolean literals, return codes, extraction and file certificates.
    /// </summary>
    private const int EIllegalBoolLiteral = 501;
    private const int EInvalidReturnCode = 502;
    private const int EFailedToExtract = 503;
    private const int EInvalidCertificate = 504;

    /// <summary>
    /// The 600s cover condition parsing, date formats, parameters, registry keys and null packages
    /// or file names.
    /// </summary>
    private const int EConditionParseError = 600;
    private const int EIllegalDateFormat = 601;
    private const int EUnknownPciIdList = 602;
    private const int EIllegalParameter = 603;
    private const int EUnsupportedRegistryKey = 604;
    private const int EFileNameIsNullOrEmpty = 605;
    private const int ENullPackage = 606;
    /// <summary>
    /// The 700s continue with system information, hardware scanning and registry types, roots and
    /// views.
    /// </summary>
    private const int EFailedToLoadSystemInformation = 700;
    private const int EFailedToRunHardwareScanner = 701;
    private const int EUnsupportedRegistryType = 702;
    private const int EFailedToReadReleaseId = 703;
    private const int EUnknownRegistryRoot = 704;
    private const int EUnknownRegistryView = 705;
    /// <summary>
    /// The 800s cover thread and installer state, power source and signatures.
    /// </summary>
    private const int EThreadAlreadyRunning = 800;
    private const int ETooManyInstallers = 801;
    private const int EItemAddedAfterCompletion = 802;
    private const int ERunningOnBattery = 803;
    private const int EIllegalSignature = 804;

    /// <summary>
    /// The 900s cover directories, files and command-line options. Their factories mostly return
    /// StandardError rather than a plain DuException.
    /// </summary>
    private const int ENoRootDirectory = 900;
    private const int EFailedToReadApplicationFolder = 901;
    private const int ESppwdRequiresAnArgument = 902;
    private const int EUnknownCommandLineOption = 903;
    private const int ENotEnoughRightsToAccess = 904;
    private const int ENoSuchDirectory = 905;
    private const int ENotADirectory = 906;
    private const int EFailedToAccessDirectory = 907; 
    private const int ENoSuchFile = 908;
    private const int EOptionMayBeSetOnlyOnce = 909;
    private const int EMissingParameterForOption = 910;
    private const int EMissingOption = 911;

    /// <summary>
    /// The 2000s cover package ids, config processing, projects, databases and cancelled
    /// installation; 2001 and 2005 to 2007 are not assigned.
    /// </summary>
    private const int EInvalidPackageId = 2000;
    private const int EErrorProcessingConfigFile = 2002;
    private const int ENoProjectFound = 2003;
    private const int ENoDatabaseFound = 2004;
    private const int EInstallationCancelled = 2008;

    /// <summary>
    /// Negative counterparts of the positive codes above, in the same numeric bands. The dictionary
    /// below keys only on the positive values and takes its descriptive texts from resource
    /// strings, not from these numbers.
    /// </summary>
    private const int EInternalErrorInfo                 = -9099;
    private const int EInvalidPciIdListInfo              = -100;
    private const int ESystemNotFoundInfo                = -101;
    private const int EUpdateRequiredInfo                = -102;
    private const int EMultipleInstancesInfo             = -103;
    private const int EInvalidManufacturerInfo           = -104;
    private const int ENoDataSourceAvailableInfo         = -105;
    private const int EFailedToDeleteFileInfo            = -106;
    private const int EFailedToLoadConfigFileInfo        = -107;
    private const int ELicenseRejectedInfo               = -120;
    private const int EFailedToQueryBiosInfo             = -108;
    private const int ENoValidBiosUpdaterFoundInfo       = -109;
    private const int EMissingProxyUserPasswordInfo      = -112;
    private const int EBiosUpdateFailedInfo              = -110;
    private const int ENoProjectAvailableInfo            = -111;

    private const int EFileSaveErrorInfo                 = -307;
    private const int ENoSuchPackageInfo                 = -200;
    private const int EFailedToFindDeskupdatePackageInfo = -201;

    private const int EFailedFindSystemInfo                           = -211;
    private const int EFailedToRetrieveSystemListInfo                 = -212;
    private const int EFailedToRetrieveSystemDetailsInfo              = -213;
    private const int EFailedToRetrievePackageDataInfo                = -214;
    private const int EFailedToRetrieveNewestVersionOfDeskUpdateInfo  = -215;
    private const int ECouldNotConnectToRemoteServerInfo              = -334;
    private const int EFailedQueryOperatingSystemsInfo                = -217;

    private const int EFileTransferExceptionInfo             = -308;
    private const int EFileTransferErrorInfo                 = -309;
    private const int EOperationCanceledInfo                 = -310;

    private const int EFailedFindSystemFromRemoteInfo        = -311;
    private const int EFailedToRetrieveSystemListFromRemoteInfo = -312;
    private const int EFailedSyemNotFoundOnRemoteInfo        = -313;
    private const int EErrorIncorrectProxyConfigurationInfo  = -399;

    private const int EInvalidServerCertificateInfo          = -305;
    private const int EAccessTokenFailedToSetInfo            = -333;
    private const int EFailedToRetrieveSystemDetailsFromRemoteInfo = -314;
    private const int EFailedToRetrieveNewestVersionOfDeskUpdateFromRemoteInfo = -315;
    private const int EFailedToRetrieveDeskUpdatePackageFromRemoteInfo = -316;
    private const int EFailedToAuthorizeUserInfo             = -306;
    private const int EFailedToQueryBiosRemoteInfo             = -317;

    private const int EDownloadPackageFailureInfo            = -321;
    private const int EDownloadPackageFailureFormatedInfo    = -331;
    private const int EIncorrectFileSizeInfo                 = -322;

    private const int ECouldNotConnectToAuthenticationServerInfo = -323;

    private const int EUnknownMethodInfo                     = -400;
    private const int EApplicationErrorInfo                  = -401;
    private const int EDriverNoFileSpecifiedInfo             = -402;
    private const int EDriverInstallationErrorInfo           = -403;

    private const int EIllegalBoolLiteralInfo                = -501;
    private const int EInvalidReturnCodeInfo                 = -502;
    private const int EFailedToExtractInfo                   = -503;
    private const int EInvalidCertificateInfo                = -504;

    private const int EConditionParseErrorInfo               = -600;
    private const int EIllegalDateFormatInfo                 = -601;
    private const int EUnknownPciIdListInfo                  = -602;
    private const int ENullPackageInfo                       = -606;
    private const int EIllegalParameterInfo                  = -603;
    private const int EUnsupportedRegistryKeyInfo            = -604;
    private const int EFileNameIsNullOrEmptyInfo             = -605;
    private const int EFailedToLoadSystemInformationInfo     = -700;
    private const int EFailedToRunHardwareScannerInfo        = -701;
    private const int EUnsupportedRegistryTypeInfo           = -702;
    private const int EFailedToReadReleaseIdInfo             = -703;
    private const int EUnknownRegistryRootInfo               = -704;
    private const int EUnknownRegistryViewInfo               = -705;
    
    private const int EThreadAlreadyRunningInfo              = -800;
    private const int ETooManyInstallersInfo                 = -801;
    private const int EItemAddedAfterCompletionInfo          = -802;
    private const int ERunningOnBatteryInfo                  = -803;
    private const int EIllegalSignatureInfo                  = -804;

    private const int ENoRootDirectoryInfo                   = -900;
    private const int EFailedToReadApplicationFolderInfo     = -901;
    private const int ESppwdRequiresAnArgumentInfo            = -902;
    private const int EUnknownCommandLineOptionInfo          = -903;
    private const int ENotEnoughRightsToAccessInfo           = -904;
    private const int ENoSuchDirectoryInfo                   = -905;
    private const int ENotADirectoryInfo                     = -906;
    private const int EFailedToAccessDirectoryInfo           = -907;
    private const int ENoSuchFileInfo                        = -908;
    private const int EOptionMayBeSetOnlyOnceInfo            = -909;
    private const int EMissingParameterForOptionInfo         = -910;
    private const int EMissingOptionInfo                     = -911;


    private const int EInvalidPackageIdInfo = -2000;
    private const int EErrorProcessingConfigFileInfo = -2002;
    private const int ENoProjectFoundInfo = -2003;
    private const int ENoDatabaseFoundInfo = -2004;
    private const int EInstallationCancelledInfo = -2008;

    /// <summary>
    /// Maps each positive code to (message template, descriptive text). Item1 feeds String.Format
    /// in the Format helpers, and Item2 feeds ShowAllErrorNumbers. The collection initializer calls
    /// Add, so a repeated key throws while the static field is initialized, which surfaces as a
    /// TypeInitializationException on first use of the class. A new code needs an entry here, or
    /// its factory throws KeyNotFoundException.
    /// </summary>
    private static readonly Dictionary<int, (string, string)> errorNumberToMessagesDict = new Dictionary<int, (string, string)>()
    {
      {EInvalidPciIdList,     (Cyronor.Base.Properties.Resources.EInvalidPciIdList, Cyronor.Base.Properties.Resources.EInvalidPciIdListInfo)    },
      {EInternalError,     (Cyronor.Base.Properties.Resources.EInternalError, Cyronor.Base.Properties.Resources.EInternalErrorInfo)    },
      {ESystemNotFound,       (Cyronor.Base.Properties.Resources.ESystemNotFound,   Cyronor.Base.Properties.Resources.ESystemNotFoundInfo)  },
      {EUpdateRequired,     (Cyronor.Base.Properties.Resources.EUpdateRequired,   Cyronor.Base.Properties.Resources.EUpdateRequiredInfo)  },
      {EMultipleInstances,     (Cyronor.Base.Properties.Resources.EMultipleInstances,   Cyronor.Base.Properties.Resources.EMultipleInstancesInfo)  },
      {EInvalidManufacturer,     (Cyronor.Base.Properties.Resources.EInvalidManufacturer, Cyronor.Base.Properties.Resources.EInvalidManufacturerInfo) },
      {ENoDataSourceAvailable, (Cyronor.Base.Properties.Resources.ENoDataSourceAvailable, Cyronor.Base.Properties.Resources.ENoDataSourceAvailableInfo)   },
      {EFailedToDeleteFile,     (Cyronor.Base.Properties.Resources.EFailedToDeleteFile,   Cyronor.Base.Properties.Resources.EFailedToDeleteFileInfo)  },
      {EFailedToLoadConfigFile,     (Cyronor.Base.Properties.Resources.EFailedToLoadConfigFile,   Cyronor.Base.Properties.Resources.EFailedToLoadConfigFileInfo)  },
      {ELicenseRejected,     (Cyronor.Base.Properties.Resources.ELicenseRejected,   Cyronor.Base.Properties.Resources.ELicenseRejectedInfo)  },
      {EFailedToQueryBios,     (Cyronor.Base.Properties.Resources.EFailedToQueryBios,   Cyronor.Base.Properties.Resources.EFailedToQueryBiosInfo)  },
      {ENoValidBiosUpdaterFound,     (Cyronor.Base.Properties.Resources.ENoValidBiosUpdaterFound,   Cyronor.Base.Properties.Resources.ENoValidBiosUpdaterFoundInfo)  },
      {EBiosUpdateFailed,     (Cyronor.Base.Properties.Resources.EBiosUpdateFailed,   Cyronor.Base.Properties.Resources.EBiosUpdateFailedInfo)  },
      {ENoProjectAvailable,     (Cyronor.Base.Properties.Resources.ENoProjectAvailable,   Cyronor.Base.Properties.Resources.ENoProjectAvailableInfo)  },

      {ENoSuchPackage,     (Cyronor.Base.Properties.Resources.ENoSuchPackage,   Cyronor.Base.Properties.Resources.ENoSuchPackageInfo)  },
      {EFailedToFindDeskupdatePackage,     (Cyronor.Base.Properties.Resources.EFailedToFindDeskupdatePackage,   Cyronor.Base.Properties.Resources.EFailedToFindDeskupdatePackageInfo)  },

      {EFailedFindSystem,     (Cyronor.Base.Properties.Resources.EFailedFindSystem,   Cyronor.Base.Properties.Resources.EFailedFindSystemInfo)  },
      {EFailedToRetrieveSystemList,     (Cyronor.Base.Properties.Resources.EFailedToRetrieveSystemList,   Cyronor.Base.Properties.Resources.EFailedToRetrieveSystemListInfo)  },
      {EFailedToRetrieveSystemDetails,     (Cyronor.Base.Properties.Resources.EFailedToRetrieveSystemDetails,   Cyronor.Base.Properties.Resources.EFailedToRetrieveSystemDetailsInfo)  },
      {EFailedToRetrievePackageData,     (Cyronor.Base.Properties.Resources.EFailedToRetrievePackageData,   Cyronor.Base.Properties.Resources.EFailedToRetrievePackageDataInfo)  },
      {EFailedToRetrieveNewestVersionOfDeskUpdate,     (Cyronor.Base.Properties.Resources.EFailedToRetrieveNewestVersionOfDeskUpdate,   Cyronor.Base.Properties.Resources.EFailedToRetrieveNewestVersionOfDeskUpdateInfo)  },
      {EFailedQueryOperatingSystems,     (Cyronor.Base.Properties.Resources.EFailedQueryOperatingSystems,   Cyronor.Base.Properties.Resources.EFailedQueryOperatingSystemsInfo)  },

      {EInvalidServerCertificate, (Cyronor.Base.Properties.Resources.EInvalidServerCertificate,   Cyronor.Base.Properties.Resources.EInvalidServerCertificateInfo) },
      {EFileTransferError,  (Cyronor.Base.Properties.Resources.EFileTransferError,   Cyronor.Base.Properties.Resources.EFileTransferErrorInfo) },
      {EFileTransferException,  (Cyronor.Base.Properties.Resources.EFileTransferException,   Cyronor.Base.Properties.Resources.EFileTransferExceptionInfo) },
      {EOperationCanceled,          (Cyronor.Base.Properties.Resources.EOperationCanceled,   Cyronor.Base.Properties.Resources.EOperationCanceledInfo) },

      {EFailedFindSystemFromRemote,     (Cyronor.Base.Properties.Resources.EFailedFindSystemFromRemote,   Cyronor.Base.Properties.Resources.EFailedFindSystemFromRemoteInfo)  },
      {EFailedSystemNotFoundOnRemote,     (Cyronor.Base.Properties.Resources.EFailedSystemNotFoundOnRemote,   Cyronor.Base.Properties.Resources.EFailedSystemNotFoundOnRemoteInfo)  },
      {EFailedToRetrieveSystemListFromRemote,     (Cyronor.Base.Properties.Resources.EFailedToRetrieveSystemListFromRemote,   Cyronor.Base.Properties.Resources.EFailedToRetrieveSystemListFromRemoteInfo)  },

      {EErrorIncorrectProxyConfiguration,     (Cyronor.Base.Properties.Resources.EErrorIncorrectProxyConfiguration,   Cyronor.Base.Properties.Resources.EErrorIncorrectProxyConfigurationInfo)  },
      {ECouldNotConnectToAuthenticationServer, (Cyronor.Base.Properties.Resources.ECouldNotConnectToAuthenticationServer, Cyronor.Base.Properties.Resources.ECouldNotConnectToAuthenticationServerInfo) },

      {EFailedToRetrieveSelectedSystemsWithPackagesFromRemote, (Cyronor.Base.Properties.Resources.EFailedToRetrieveSelectedSystemsWithPackagesFromRemote, Cyronor.Base.Properties.Resources.EFailedToRetrieveSelectedSystemsWithPackagesFromRemoteInfo) },

      { EFailedToRetrieveNewestVersionOfDeskUpdateFromRemote, (Cyronor.Base.Properties.Resources.EFailedToRetrieveNewestVersionOfDeskUpdateFromRemote,  Cyronor.Base.Properties.Resources.EFailedToRetrieveNewestVersionOfDeskUpdateFromRemoteInfo) },
      { EFailedToDownloadDeskUpdatePackageFromRemote, (Cyronor.Base.Properties.Resources.EFailedToRetrieveDeskUpdatePackageFromRemote,  Cyronor.Base.Properties.Resources.EFailedToRetrieveDeskUpdatePackageFromRemoteInfo) },

      {EFailedToAuthorizeUser, (Cyronor.Base.Properties.Resources.EFailedToAuthorizeUser,   Cyronor.Base.Properties.Resources.EFailedToAuthorizeUserInfo) },
      {EFailedToQueryBiosRemote, (Cyronor.Base.Properties.Resources.EFailedToQueryBiosRemote,   Cyronor.Base.Properties.Resources.EFailedToQueryBiosRemoteInfo) },

      {EDownloadPackageFailure, (Cyronor.Base.Properties.Resources.EDownloadPackageFailure,   Cyronor.Base.Properties.Resources.EDownloadPackageFailureInfo) },
      {EDownloadPackageFailureFormated, (Cyronor.Base.Properties.Resources.EDownloadPackageFailureFormated,   Cyronor.Base.Properties.Resources.EDownloadPackageFailureFormatedInfo) },
      {EIncorrectFileSize, (Cyronor.Base.Properties.Resources.EIncorrectFileSize,   Cyronor.Base.Properties.Resources.EIncorrectFileSizeInfo) },

      {EUnknownMethod,      (Cyronor.Base.Properties.Resources.EUnknownMethod,   Cyronor.Base.Properties.Resources.EUnknownMethodInfo)  },
      {EApplicationError,      (Cyronor.Base.Properties.Resources.EApplicationError,   Cyronor.Base.Properties.Resources.EApplicationErrorInfo)  },
      {EDriverNoFileSpecified,      (Cyronor.Base.Properties.Resources.EDriverNoFileSpecified,   Cyronor.Base.Properties.Resources.EDriverNoFileSpecifiedInfo)  },
      {EDriverInstallationError,      (Cyronor.Base.Properties.Resources.EDriverInstallationError,   Cyronor.Base.Properties.Resources.EDriverInstallationErrorInfo)  },

      {EIllegalBoolLiteral, (Cyronor.Base.Properties.Resources.EIllegalBoolLiteral,   Cyronor.Base.Properties.Resources.EIllegalBoolLiteralInfo) },
      { EInvalidReturnCode, (Cyronor.Base.Properties.Resources.EInvalidReturnCode,   Cyronor.Base.Properties.Resources.EInvalidReturnCodeInfo) },
      { EFailedToExtract, (Cyronor.Base.Properties.Resources.EFailedToExtract,  Cyronor.Base.Properties.Resources.EFailedToExtractInfo) },
      { EInvalidCertificate, (Cyronor.Base.Properties.Resources.EInvalidCertificate,   Cyronor.Base.Properties.Resources.EInvalidCertificateInfo) },

      {EConditionParseError, (Cyronor.Base.Properties.Resources.EConditionParseError, Cyronor.Base.Properties.Resources.EConditionParseErrorInfo)      },
      {EIllegalDateFormat, (Cyronor.Base.Properties.Resources.EIllegalDateFormat,   Cyronor.Base.Properties.Resources.EIllegalDateFormatInfo)  },
      { EUnknownPciIdList, (Cyronor.Base.Properties.Resources.EUnknownPciIdList,   Cyronor.Base.Properties.Resources.EUnknownPciIdListInfo)  },
      { EIllegalParameter, (Cyronor.Base.Properties.Resources.EIllegalParameter,   Cyronor.Base.Properties.Resources.EIllegalParameterInfo)  },
      { EUnsupportedRegistryKey, (Cyronor.Base.Properties.Resources.EUnsupportedRegistryKey,   Cyronor.Base.Properties.Resources.EUnsupportedRegistryKeyInfo)  },
      { EFileNameIsNullOrEmpty, (Cyronor.Base.Properties.Resources.EFileNameIsNullOrEmpty,   Cyronor.Base.Properties.Resources.EFileNameIsNullOrEmptyInfo)  },
      { ENullPackage, (Cyronor.Base.Properties.Resources.ENullPackage,   Cyronor.Base.Properties.Resources.ENullPackageInfo)  },
      { EFailedToLoadSystemInformation, (Cyronor.Base.Properties.Resources.EFailedToLoadSystemInformation,   Cyronor.Base.Properties.Resources.EFailedToLoadSystemInformationInfo)  },
      { EFailedToRunHardwareScanner, (Cyronor.Base.Properties.Resources.EFailedToRunHardwareScanner,  Cyronor.Base.Properties.Resources.EFailedToRunHardwareScannerInfo)  },
      { EUnsupportedRegistryType, (Cyronor.Base.Properties.Resources.EUnsupportedRegistryType,   Cyronor.Base.Properties.Resources.EUnsupportedRegistryTypeInfo)  },
      { EFailedToReadReleaseId, (Cyronor.Base.Properties.Resources.EFailedToReadReleaseId,   Cyronor.Base.Properties.Resources.EFailedToReadReleaseIdInfo)  },
      { EUnknownRegistryRoot, (Cyronor.Base.Properties.Resources.EUnknownRegistryRoot,   Cyronor.Base.Properties.Resources.EUnknownRegistryRootInfo)  },
      { EUnknownRegistryView, (Cyronor.Base.Properties.Resources.EUnknownRegistryView,   Cyronor.Base.Properties.Resources.EUnknownRegistryViewInfo)  },
      { EThreadAlreadyRunning, (Cyronor.Base.Properties.Resources.EThreadAlreadyRunning,   Cyronor.Base.Properties.Resources.EThreadAlreadyRunningInfo)  },
      { ETooManyInstallers, (Cyronor.Base.Properties.Resources.ETooManyInstallers,   Cyronor.Base.Properties.Resources.ETooManyInstallersInfo)  },
      { EItemAddedAfterCompletion, (Cyronor.Base.Properties.Resources.EItemAddedAfterCompletion,   Cyronor.Base.Properties.Resources.EItemAddedAfterCompletionInfo)  },
      { ERunningOnBattery, (Cyronor.Base.Properties.Resources.ERunningOnBattery,   Cyronor.Base.Properties.Resources.ERunningOnBatteryInfo)  },
      { EIllegalSignature, (Cyronor.Base.Properties.Resources.EIllegalSignature,   Cyronor.Base.Properties.Resources.EIllegalSignatureInfo)  },

      { ENoRootDirectory, (Cyronor.Base.Properties.Resources.ENoRootDirectory,   Cyronor.Base.Properties.Resources.ENoRootDirectoryInfo)  },
      { EFailedToReadApplicationFolder, (Cyronor.Base.Properties.Resources.EFailedToReadApplicationFolder,   Cyronor.Base.Properties.Resources.EFailedToReadApplicationFolderInfo)  },
      { ESppwdRequiresAnArgument, (Cyronor.Base.Properties.Resources.ESppwdRequiresAnArgument,  Cyronor.Base.Properties.Resources.ESppwdRequiresAnArgumentInfo) },
      { EUnknownCommandLineOption, (Cyronor.Base.Properties.Resources.EUnknownCommandLineOption,   Cyronor.Base.Properties.Resources.EUnknownCommandLineOptionInfo) },
      { ENotEnoughRightsToAccess, (Cyronor.Base.Properties.Resources.ENotEnoughRightsToAccess,  Cyronor.Base.Properties.Resources.ENotEnoughRightsToAccessInfo) },
      { ENoSuchDirectory, (Cyronor.Base.Properties.Resources.ENoSuchDirectory,   Cyronor.Base.Properties.Resources.ENoSuchDirectoryInfo)  },
      { ENotADirectory, (Cyronor.Base.Properties.Resources.ENotADirectory,   Cyronor.Base.Properties.Resources.ENotADirectoryInfo)  },
      { EFailedToAccessDirectory, (Cyronor.Base.Properties.Resources.EFailedToAccessDirectory,  Cyronor.Base.Properties.Resources.EFailedToAccessDirectoryInfo) },
      { ENoSuchFile, (Cyronor.Base.Properties.Resources.ENoSuchFile,  Cyronor.Base.Properties.Resources.ENoSuchFileInfo) },
      { EOptionMayBeSetOnlyOnce, (Cyronor.Base.Properties.Resources.EOptionMayBeSetOnlyOnce,  Cyronor.Base.Properties.Resources.EOptionMayBeSetOnlyOnceInfo) },
      { EMissingParameterForOption, (Cyronor.Base.Properties.Resources.EMissingParameterForOption,  Cyronor.Base.Properties.Resources.EMissingParameterForOptionInfo) },
      { EMissingOption, (Cyronor.Base.Properties.Resources.EMissingOption,   Cyronor.Base.Properties.Resources.EMissingOptionInfo)  },

      { EInvalidPackageId, (Cyronor.Base.Properties.Resources.EInvalidPackageId,   Cyronor.Base.Properties.Resources.EInvalidPackageIdInfo)  },
      { EErrorProcessingConfigFile, (Cyronor.Base.Properties.Resources.EErrorProcessingConfigFile,   Cyronor.Base.Properties.Resources.EErrorProcessingConfigFileInfo)  },
      { ENoProjectFound, (Cyronor.Base.Properties.Resources.ENoProjectFound,   Cyronor.Base.Properties.Resources.ENoProjectFoundInfo)  },
      { ENoDatabaseFound, (Cyronor.Base.Properties.Resources.ENoDatabaseFound,    Cyronor.Base.Properties.Resources.ENoDatabaseFoundInfo)  },
      { EInstallationCancelled, (Cyronor.Base.Properties.Resources.EInstallationCancelled,    Cyronor.Base.Properties.Resources.EInstallationCancelledInfo)  },

      { EFileSaveError, (Cyronor.Base.Properties.Resources.EFileSaveError,    Cyronor.Base.Properties.Resources.EFileSaveErrorInfo)  },

      { EAccessTokenFailedToSet, (Cyronor.Base.Properties.Resources.EAccessTokenFailedToSet,    Cyronor.Base.Properties.Resources.EAccessTokenFailedToSetInfo)  },

      { EMissingProxyUserPassword, (Cyronor.Base.Properties.Resources.EMissingProxyUserPassword,  Cyronor.Base.Properties.Resources.EMissingProxyUserPasswordInfo)},

      { ECouldNotConnectToRemoteServer, (Cyronor.Base.Properties.Resources.ECouldNotConnectToRemoteServer,   Cyronor.Base.Properties.Resources.ECouldNotConnectToRemoteServerInfo)  }


    };

    /// <summary>
    /// Distinct exception type for cancelled installations, so callers can catch it separately from
    /// other DuException errors. Being nested, it can reach the private code constant.
    /// </summary>
    public class InstallationCancelledException : DuException
    {
      /// <summary>
      /// The code is fixed to EInstallationCancelled (2008) here, so only the message text comes
      /// from the caller.
      /// </summary>
      public InstallationCancelledException(string errMsg, Exception e) :
        base(EInstallationCancelled, errMsg, e)
      {
      }
    }

    /// <summary>
    /// Shared path for most factories: looks up the template for errc and formats it with args. It
    /// returns a DuException carrying errc, the text and e as the inner exception.
    /// </summary>
    private static DuException FormatError(Exception e, int errc, 
      params object[] args)
    {
      // The indexer throws KeyNotFoundException for a code missing from the dictionary.
      // String.Format throws FormatException if the template uses an index at or beyond
      // args.Length, so args must match the template's placeholders ({0} and {1} need two values).
      return new DuException(errc,
        String.Format(errorNumberToMessagesDict[errc].Item1, args), e);
    }

    /// <summary>
    /// Same lookup and formatting as FormatError, but wraps the result in a StandardError.
    /// Factories with a DuException return type still call it, so a StandardError is usable where a
    /// DuException is expected.
    /// </summary>
    private static StandardError FormatStandardError(Exception e, int errc,
      params object[] args)
    {
      // A null element inside args is rendered as an empty string by String.Format, which is why
      // some callers substitute visible placeholder text.
      return new StandardError(errc,
        String.Format(errorNumberToMessagesDict[errc].Item1, args), e);
    }

    /// <summary>
    /// errc only selects the message template here. The exception's number comes from the
    /// InstallationCancelledException constructor, not from errc.
    /// </summary>
    private static InstallationCancelledException FormatCancelled(Exception e, int errc, 
      params object[] args)
    {
      // With no args, as InstallationCancelled passes, the template must contain no placeholders,
      // or String.Format throws.
      return new InstallationCancelledException(
         String.Format(errorNumberToMessagesDict[errc].Item1, args), e);
    }

    /// <summary>
    /// The id fills the template's first placeholder; e becomes the inner exception or stays null.
    /// </summary>
    public static DuException InvalidPciIdList(string id, Exception e = null)
    {
      return FormatError(e, EInvalidPciIdList, id);
    }

    /// <summary>
    /// Uses the StandardError helper although the declared return type is DuException, so callers
    /// see only the DuException surface.
    /// </summary>
    public static DuException SystemNotFound(Exception e = null)
    {
      return FormatStandardError(e, ESystemNotFound);
    }
    
    /// <summary>
    /// swpool is a nullable int. A null value goes into the argument array as null and shows up as
    /// empty text in the message, while 42 would appear as "42".
    /// </summary>
    public static DuException NoSuchPackage(int? swpool, string swvariant, string displayName,
      Exception e = null)
    {
      return FormatError(e, ENoSuchPackage, swpool, swvariant, displayName);
    }

    public static DuException UnknownMethod(string name, Exception e = null)
    {
      return FormatError(e, EUnknownMethod, name);
    }

    /// <summary>
    /// The inner exception serves twice: as the inner exception and as the third template argument,
    /// its message text.
    /// </summary>
    public static DuException ApplicationError(string fileName, string parameters,
      Exception e = null)
    {
      // Without an inner exception the third placeholder shows "-None-" instead of an empty
      // string.
      return FormatError(e, EApplicationError, fileName, parameters, e?.Message ?? "-None-");
    }

    /// <summary>
    /// The arguments reach the template in the order pattern, folder, the reverse of the parameter
    /// order, so {0} is the pattern and {1} the folder.
    /// </summary>
    public static DuException DriverNoFileSpecified(string folder, string pattern,
      Exception e = null)
    {
      return FormatError(e, EDriverNoFileSpecified, pattern, folder);
    }

    /// <summary>
    /// errorCode is boxed into the argument array and formatted by whatever specifier the template
    /// gives its placeholder.
    /// </summary>
    public static DuException DriverInstallationError(string file, int errorCode, string win32Msg,
      Exception e = null)
    {
      return FormatError(e, EDriverInstallationError, file, errorCode, win32Msg);
    }

    public static DuException IllegalBoolLiteral(string value,
      Exception e = null)
    {
      return FormatError(e, EIllegalBoolLiteral, value);
    }

    /// <summary>
    /// retCode is the second template argument, after the file name.
    /// </summary>
    public static DuException InvalidReturnCode(string fileName, int retCode,
      Exception e = null)
    {
      return FormatError(e, EInvalidReturnCode, fileName, retCode);
    }

    /// <summary>
    /// The third argument is the inner exception's message. When e is null it is null and renders
    /// as empty text.
    /// </summary>
    public static DuException FailedToExtract(string fileName, string directory,
      Exception e = null)
    {
      return FormatError(e, EFailedToExtract, fileName, directory, e?.Message);
    }

    /// <summary>
    /// Wraps an arbitrary parser message; the text goes in as {0}, so braces inside msg are not
    /// treated as placeholders.
    /// </summary>
    public static DuException ConditionParserError(string msg, Exception e = null)
    {
      return FormatError(e, EConditionParseError, msg);
    }

    /// <summary>
    /// Uses the catch-all code 9099.
    /// </summary>
    public static DuException InternalError(string msg, Exception e = null)
    {
      return FormatError(e, EInternalError, msg);
    }

    /// <summary>
    /// The rejected date text is passed as given, so the message shows the exact input that failed.
    /// </summary>
    public static DuException IllegalDateFormat(string driverDate, Exception e = null)
    {
      return FormatError(e, EIllegalDateFormat, driverDate);
    }

    public static DuException UnknownPciIdList(string name, Exception e = null)
    {
      return FormatError(e, EUnknownPciIdList, name);
    }

    public static DuException FileNameIsNullOrEmpty(string name, Exception e = null)
    {
      return FormatError(e, EFileNameIsNullOrEmpty, name);
    }

    public static DuException UnsupportedRegistryKey(string key, Exception e = null)
    {
      return FormatError(e, EUnsupportedRegistryKey, key);
    }

    public static DuException IllegalParameter(string name, Exception e = null)
    {
      return FormatError(e, EIllegalParameter, name);
    }

    /// <summary>
    /// No template arguments, so the resource text for 606 must have no placeholders.
    /// </summary>
    public static DuException NullPackage(Exception e = null)
    {
      return FormatError(e, ENullPackage);
    }

    public static DuException UnknownRegistryRoot(string key, Exception e = null)
    {
      return FormatError(e, EUnknownRegistryRoot, key);
    }

    public static DuException UnknownRegistryView(string view, Exception e = null)
    {
      return FormatError(e, EUnknownRegistryView, view);
    }

    public static DuException UnsupportedRegistryType(string type, Exception e = null)
    {
      return FormatError(e, EUnsupportedRegistryType, type);
    }

    /// <summary>
    /// This and the following no-argument factories rely on templates without placeholders, for the
    /// same reason.
    /// </summary>
    public static DuException FailedToLoadSystemInformation(Exception e = null)
    {
      return FormatError(e, EFailedToLoadSystemInformation);
    }
    
    public static DuException FailedToRunHardwareScanner(Exception e = null)
    {
      return FormatError(e, EFailedToRunHardwareScanner);
    }

    public static DuException FailedToReadReleaseId(Exception e = null)
    {
      return FormatError(e, EFailedToReadReleaseId);
    }

    public static DuException ThreadAlreadyRunning(Exception e = null)
    {
      return FormatError(e, EThreadAlreadyRunning);
    }

    public static DuException TooManyInstallers(Exception e = null)
    {
      return FormatError(e, ETooManyInstallers);
    }

    public static DuException ItemAddedAfterCompletion(Exception e = null)
    {
      return FormatError(e, EItemAddedAfterCompletion);
    }
    
    public static DuException RunningOnBattery(Exception e = null)
    {
      return FormatError(e, ERunningOnBattery);
    }

    /// <summary>
    /// The file name becomes {0} in the message for code 804.
    /// </summary>
    public static DuException IllegalSignature(string fileName, Exception e = null)
    {
      return FormatError(e, EIllegalSignature, fileName);
    }

    /// <summary>
    /// The raw string that failed as a package id is shown in the message for code 2000.
    /// </summary>
    public static DuException InvalidPackageId(string s, Exception e = null)
    {
      return FormatError(e, EInvalidPackageId, s);
    }

    public static DuException ErrorProcessingConfigFile(string fileName, Exception e = null)
    {
      return FormatError(e, EErrorProcessingConfigFile, fileName);
    }

    public static DuException NoProjectFound(string projectName, Exception e = null)
    {
      return FormatError(e, ENoProjectFound, projectName);
    }

    public static DuException NoDatabaseFound(string dbName, Exception e = null)
    {
      return FormatError(e, ENoDatabaseFound, dbName);
    }

    /// <summary>
    /// Returns the nested exception type rather than DuException, so callers can throw and catch it
    /// specifically.
    /// </summary>
    public static InstallationCancelledException InstallationCancelled(
      Exception e = null)
    {
      // Goes through FormatCancelled, the only caller of that helper shown here.
      return FormatCancelled(e, EInstallationCancelled);
    }

    public static DuException UpdateRequired(Exception e = null)
    {
      return FormatError(e, EUpdateRequired);
    }

    public static DuException MultipleInstances(Exception e = null)
    {
      return FormatError(e, EMultipleInstances);
    }

    /// <summary>
    /// The template receives expected as {0} and found as {1}.
    /// </summary>
    public static DuException InvalidManufacturer(string expected, string found, 
      Exception e = null)
    {
      return FormatError(e, EInvalidManufacturer, expected, found);
    }

    public static DuException NoDataSourceAvailable(Exception e = null)
    {
      return FormatError(e, ENoDataSourceAvailable);
    }

    public static DuException FailedToDeleteFile(string fileName, Exception e = null)
    {
      return FormatError(e, EFailedToDeleteFile, fileName);
    }

    public static DuException LicenseRejected(Exception e = null)
    {
      return FormatError(e, ELicenseRejected);
    }
    /// <summary>
    /// source fills the template of the public code 310, so the message can name what was
    /// cancelled.
    /// </summary>
    public static DuException OperationCanceled(string source, Exception e = null)
    {
      return FormatError(e, EOperationCanceled, source);
    }
    /// <summary>
    /// Overload without a variant id, using code 321. Passing only an Exception selects this
    /// overload, and passing a string selects the next one.
    /// </summary>
    public static DuException DownloadPackageFailure(Exception e = null)
    {
      return FormatError(e, EDownloadPackageFailure);
    }

    /// <summary>
    /// Same kind of failure, but with code 331, whose template takes the variant id as {0}.
    /// </summary>
    public static DuException DownloadPackageFailure(string softwareVariantId, Exception e = null)
    {
      return FormatError(e, EDownloadPackageFailureFormated, softwareVariantId);
    }

    /// <summary>
    /// No template arguments; the inner exception, if any, carries the detail.
    /// </summary>
    public static DuException FailedToAuthorizeUser(Exception e = null)
    {
      return FormatError(e, EFailedToAuthorizeUser);
    }

    public static DuException FailedQueryOperatingSystems(Exception e = null)
    {
      return FormatError(e, EFailedQueryOperatingSystems);
    }
    public static DuException FailedToRetrieveNewestVersionOfDeskUpdate(Exception e = null)
    {
      return FormatError(e, EFailedToRetrieveNewestVersionOfDeskUpdate);
    }

    public static DuException FailedToQueryBios(Exception e = null)
    {
      return FormatError(e, EFailedToQueryBios);
    }

    public static DuException FailedToQueryBiosRemote(Exception e = null)
    {
      return FormatError(e, EFailedToQueryBiosRemote);
    }

    /// <summary>
    /// The searched path is placed in the message for code 109.
    /// </summary>
    public static DuException NoValidBiosUpdaterFound(string path, Exception e = null)
    {
      return FormatError(e, ENoValidBiosUpdaterFound, path);
    }

    /// <summary>
    /// msg is inserted as an argument, not used as a format string, so its content cannot break the
    /// template.
    /// </summary>
    public static DuException BiosUpdateFailed(string msg, Exception e = null)
    {
      return FormatError(e, EBiosUpdateFailed, msg);
    }

    public static DuException NoRootDirectory(Exception e = null)
    {
      return FormatError(e, ENoRootDirectory);
    }

    public static DuException FailedToReadApplicationFolder(Exception e = null)
    {
      return FormatError(e, EFailedToReadApplicationFolder);
    }

    /// <summary>
    /// No arguments, so the resource text for 902 must not contain placeholders.
    /// </summary>
    public static DuException SppwdRequiresAnArgument(Exception e = null)
    {
      return FormatError(e, ESppwdRequiresAnArgument);
    }

    /// <summary>
    /// Command-line errors from here to MissingOption are declared to return StandardError itself.
    /// </summary>
    public static StandardError UnknownCommandLineOption(string option, 
      Exception e = null)
    {
      return FormatStandardError(e, EUnknownCommandLineOption, option);
    }

    public static StandardError NoProjectAvailable(Exception e = null)
    {
      return FormatStandardError(e, ENoProjectAvailable);
    }

    /// <summary>
    /// fieldName names which proxy setting is wrong and is shown as {0} for code 399.
    /// </summary>
    public static DuException IncorrectProxyConfiguration(string fieldName, Exception e = null)
    {
      return FormatError(e, EErrorIncorrectProxyConfiguration, fieldName);
    }

    public static StandardError NotEnoughRightsToAccess(string dir,
      Exception e = null)
    {
      return FormatStandardError(e, ENotEnoughRightsToAccess, dir);
    }
    public static StandardError NoSuchDirectory(string dir,
      Exception e = null)
    {
      return FormatStandardError(e, ENoSuchDirectory, dir);
    }
    public static StandardError NotADirectory(string dir,
      Exception e = null)
    {
      return FormatStandardError(e, ENotADirectory, dir);
    }

    public static StandardError FailedToAccessDirectory(string dir,
      Exception e = null)
    {
      return FormatStandardError(e, EFailedToAccessDirectory, dir);
    }
    
    /// <summary>
    /// A null fileName is replaced by the text "(null)" before formatting. A missing name then
    /// appears visibly instead of as an empty gap.
    /// </summary>
    public static StandardError NoSuchFile(string fileName,
      Exception e = null)
    {
      return FormatStandardError(e, ENoSuchFile, fileName ?? "(null)");
    }

    public static StandardError FailedToLoadConfigFile(string fileName,
      Exception e = null)
    {
      return FormatStandardError(e, EFailedToLoadConfigFile, fileName);
    }

    public static StandardError CouldNotConnectToAuthenticationServer(Exception e = null)
    {
      return FormatStandardError(e, ECouldNotConnectToAuthenticationServer);
    }

    /// <summary>
    /// Takes no exception parameter, so the result never has an inner exception.
    /// </summary>
    public static DuException FailedToFindDeskupdatePackage(string filePath)
    {
      return FormatError(null, EFailedToFindDeskupdatePackage, filePath);
    }

    public static DuException FailedFindSystem(Exception e = null)
    {
      return FormatError(e, EFailedFindSystem);
    }

    public static DuException FailedToRetrieveSystemList(Exception e = null)
    {
      return FormatError(e, EFailedToRetrieveSystemList);
    }

    public static DuException FailedToRetrieveSystemDetails(Exception e = null)
    {
      return FormatError(e, EFailedToRetrieveSystemDetails);
    }

    public static DuException FailedToRetrievePackageData(string packageId, Exception e = null)
    {
      return FormatError(e, EFailedToRetrievePackageData, packageId);
    }

    /// <summary>
    /// The status code is boxed and formatted by String.Format. With a plain {0} an enum value such
    /// as HttpStatusCode.NotFound appears by its name rather than as 404.
    /// </summary>
    public static DuException FileTransferError(HttpStatusCode httpStatusCode, Exception e = null)
    {
      return FormatError(e, EFileTransferError, httpStatusCode);
    }

    public static DuException FileSaveError(string fileName, Exception e = null)
    {
      return FormatError(e, EFileSaveError, fileName);
    }

    /// <summary>
    /// Only the inner exception distinguishes one transfer exception from another; the template has
    /// no arguments.
    /// </summary>
    public static DuException FileTransferException(Exception e = null)
    {
      return FormatError(e, EFileTransferException);
    }

    public static DuException FailedFindSystemFromRemote(Exception e = null)
    {
      return FormatError(e, EFailedFindSystemFromRemote);
    }

    /// <summary>
    /// The exception comes first and has no default here, so callers must pass it, even if null.
    /// Board, OS and Architecture fill {0}, {1} and {2}.
    /// </summary>
    public static DuException FailedSystemNotFoundOnRemote(Exception e, string Board, string OS, string Architecture)
    {
      return FormatError(e, EFailedSystemNotFoundOnRemote, Board, OS, Architecture);
    }

    public static DuException FailedToRetrieveSystemListFromRemote(Exception e = null)
    {
      return FormatError(e, EFailedToRetrieveSystemListFromRemote);
    }
    public static DuException FailedToRetrieveSelectedSystemsWithPackagesFromRemote(Exception e = null)
    {
      return FormatError(e, EFailedToRetrieveSelectedSystemsWithPackagesFromRemote);
    }
    public static DuException FailedToRetrieveNewestVersionOfDeskUpdateFromRemote(Exception e = null)
    {
      return FormatError(e, EFailedToRetrieveNewestVersionOfDeskUpdateFromRemote);
    }
    public static DuException FailedToDownloadDeskUpdatePackageFromRemote(Exception e = null)
    {
      return FormatError(e, EFailedToDownloadDeskUpdatePackageFromRemote);
    }

    /// <summary>
    /// Built with a null inner exception and the public code 322.
    /// </summary>
    public static DuException IncorrectFileSize()
    {
      return FormatError(null, EIncorrectFileSize);
    }

    /// <summary>
    /// The file whose certificate was rejected is the only template argument; there is no inner
    /// exception.
    /// </summary>
    public static DuException InvalidCertificate(string fileName)
    {
      return FormatError(null, EInvalidCertificate, fileName);
    }

    public static DuException InvalidServerCertificate(Exception e = null)
    {
      return FormatError(e, EInvalidServerCertificate);
    }

    public static StandardError OptionMayBeSetOnlyOnce(string option, Exception e = null)
    {
      return FormatStandardError(e, EOptionMayBeSetOnlyOnce, option);
    }

    public static StandardError MissingParameterForOption(string option, Exception e = null)
    {
      return FormatStandardError(e, EMissingParameterForOption, option);
    }

    public static StandardError MissingOption(string option, Exception e = null)
    {
      return FormatStandardError(e, EMissingOption, option);
    }

    /// <summary>
    /// The exception parameter has no default, unlike most factories, so callers must supply it.
    /// </summary>
    public static DuException AccessTokenFailedToSet(Exception e)
    {
      return FormatError(e, EAccessTokenFailedToSet);
    }

    /// <summary>
    /// Takes no arguments at all; inner exception and template arguments are both empty.
    /// </summary>
    public static DuException MissingProxyUserPassword()
    {
      return FormatError(null, EMissingProxyUserPassword);
    }
    /// <summary>
    /// Same shape as MissingProxyUserPassword, using code 334.
    /// </summary>
    public static DuException CouldNotConnectToRemoteServer()
    {
      return FormatError(null, ECouldNotConnectToRemoteServer);
    }
    /// <summary>
    /// Returns one line per dictionary entry with its code and descriptive text (Item2), not the
    /// message template. Because the keys are sorted first, 100 comes first and 9099 last.
    /// </summary>
    public static string ShowAllErrorNumbers()
    {
      // The keys are copied into a list because Dictionary enumeration follows no numeric order;
      // here 9099 is the second entry added.
      List<int> k = errorNumberToMessagesDict.Keys.ToList();
      // Ascending integer sort, so 2008 comes before 9099 and 120 after 112.
      k.Sort();
      StringBuilder sb = new StringBuilder();
      foreach (var key in k)
      {
        // "{0,6}" right-aligns the code in six characters: 100 prints as three spaces then "100",
        // and 9099 as two spaces then "9099". AppendLine ends each entry with Environment.NewLine.
        sb.AppendLine(String.Format("{0,6} : {1}", key, errorNumberToMessagesDict[key].Item2));
      }
      // With no entries this would be an empty string; the dictionary here is never empty, so the
      // table always has content.
      return sb.ToString();
    }
  }
}
