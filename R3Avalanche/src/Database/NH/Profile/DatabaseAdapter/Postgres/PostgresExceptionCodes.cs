/*
 * Names the PostgreSQL SQLSTATE error codes as string fields, so code that catches a database
 * error can compare its five-character state with a named value instead of a bare literal. There
 * are two groups: two-character class codes and full five-character codes. Each full code begins
 * with the two characters of its class. For example, UniqueViolation "23505" starts with "23",
 * which is ClassIntegrityConstraintViolation. Nothing is computed here. Every member is a static
 * field, so there is no instance state and no call order to keep.
 */
namespace R3.Avalanche.Database.NH.Profile.DatabaseAdapter.Postgres
{
    /// <summary>
    /// Every member is static, so values are read through the type name, as in
    /// PostgresExceptionCodes.DeadlockDetected, and an instance of the class adds nothing.
    /// </summary>
    public class PostgresExceptionCodes
    {
        #region "Class Codes"

        /// <summary>
        /// A class code is the first two characters of a full state. To test which class an error
        /// falls in, compare those two characters with a field here. For example, "40P01" begins
        /// with "40" and so belongs to ClassTransactionRollback, even though no class field holds
        /// "40P01" itself.
        /// </summary>
        public static string ClassSuccessfulCompletion = "00";
        /// <summary>
        /// Classes "00", "01" and "02" report success, warnings and no data rather than failures,
        /// so a handler that looks only for errors has to treat these three classes apart from the
        /// rest.
        /// </summary>
        public static string ClassWarning = "01";
        public static string ClassNoData = "02";
        public static string ClassSqlStatementNotYetComplete = "03";
        public static string ClassConnectionException = "08";
        public static string ClassTriggeredActionException = "09";
        /// <summary>
        /// Several class codes contain letters ("0A", "0B", "0F", "0L", "0P", "0Z", "2B", "F0",
        /// "HV", "P0", "XX"), so classes can only be matched as text. Parsing them as numbers would
        /// fail or merge different classes.
        /// </summary>
        public static string ClassFeatureNotSupported = "0A";
        public static string ClassInvalidTransactionInitiation = "0B";
        public static string ClassLocatorException = "0F";
        public static string ClassInvalidGrantor = "0L";
        public static string ClassInvalidRoleSpecification = "0P";
        public static string ClassDiagnosticsException = "0Z";
        public static string ClassCaseNotFound = "20";
        public static string ClassCardinalityViolation = "21";
        public static string ClassDataException = "22";
        public static string ClassIntegrityConstraintViolation = "23";
        public static string ClassInvalidCursorState = "24";
        public static string ClassInvalidTransactionState = "25";
        public static string ClassInvalidSqlStatementName = "26";
        public static string ClassTriggeredDataChangeViolation = "27";
        public static string ClassInvalidAuthorizationSpecification = "28";
        public static string ClassDependentPrivilegeDescriptorsStillExist = "2B";
        public static string ClassInvalidTransactionTermination = "2D";
        public static string ClassSqlRoutineException = "2F";
        public static string ClassInvalidCursorName = "34";
        public static string ClassExternalRoutineException = "38";
        public static string ClassExternalRoutineInvocationException = "39";
        public static string ClassSavepointException = "3B";
        public static string ClassInvalidCatalogName = "3D";
        public static string ClassInvalidSchemaName = "3F";
        /// <summary>
        /// Class "40" groups the transaction rollback codes defined further down, including
        /// SerializationFailure "40001" and DeadlockDetected "40P01". A single prefix check against
        /// this field therefore matches both.
        /// </summary>
        public static string ClassTransactionRollback = "40";
        public static string ClassSyntaxErrorOrAccessRuleViolation = "42";
        public static string ClassWithCheckOptionViolation = "44";
        public static string ClassInsufficientResources = "53";
        public static string ClassProgramLimitExceeded = "54";
        public static string ClassObjectNotInPrerequisiteState = "55";
        public static string ClassOperatorIntervention = "57";
        public static string ClassSystemError = "58";
        /// <summary>
        /// The last four classes, "F0", "HV", "P0" and "XX", break the numeric order of the list. A
        /// sorted or range-based lookup over class codes would place them after every digit-led
        /// class.
        /// </summary>
        public static string ClassConfigurationFileError = "F0";
        public static string ClassForeignDataWrapperError = "HV";
        public static string ClassPlPgsqlError = "P0";
        public static string ClassInternalError = "XX";

        #endregion

        #region "Error Codes"

        /// <summary>
        /// Within each class, the code ending in "000" is that class's generic condition, and the
        /// other codes in the class name narrower cases. For example, DataException "22000" sits
        /// under class "22" beside DivisionByZero "22012". Every class field above has such a
        /// generic entry below. Comparing a state with the class plus "000" therefore matches only
        /// the generic case, while comparing the first two characters matches the whole class.
        /// </summary>
        public static string SuccessfulCompletion = "00000";
        public static string Warning = "01000";
        public static string NullValueEliminatedInSetFunction = "01003";
        /// <summary>
        /// StringDataRightTruncationWarning ("01004") and StringDataRightTruncationException
        /// ("22001") describe the same condition in two classes, a warning and a data error. The
        /// suffix is the only thing in the name that tells them apart, so pick by class.
        /// </summary>
        public static string StringDataRightTruncationWarning = "01004";
        public static string PrivilegeNotRevoked = "01006";
        public static string PrivilegeNotGranted = "01007";
        public static string ImplicitZeroBitPadding = "01008";
        /// <summary>
        /// The subclass part may also contain letters, as in "0100C" here and "2200B" to "2200T"
        /// below. Codes must therefore be kept and compared as strings, and no order or range
        /// between them can be worked out arithmetically.
        /// </summary>
        public static string DynamicResultSetsReturned = "0100C";
        /// <summary>
        /// Codes with "P" in the third position, such as this one, ProtocolViolation "08P01" and
        /// InvalidTextRepresentation "22P02", sit in the same classes as the codes beside them.
        /// Their class is still read from the first two characters.
        /// </summary>
        public static string DeprecatedFeature = "01P01";
        public static string NoData = "02000";
        public static string NoAdditionalDynamicResultSetsReturned = "02001";
        public static string SqlStatementNotYetComplete = "03000";
        /// <summary>
        /// Every code from "08000" to "08P01" starts with "08". Matching ClassConnectionException
        /// therefore catches a refused, lost or failed connection in one test, while the individual
        /// fields separate them when the cause matters.
        /// </summary>
        public static string ConnectionException = "08000";
        public static string SqlclientUnableToEstablishSqlconnection = "08001";
        public static string ConnectionDoesNotExist = "08003";
        public static string SqlserverRejectedEstablishmentOfSqlconnection = "08004";
        public static string ConnectionFailure = "08006";
        public static string TransactionResolutionUnknown = "08007";
        public static string ProtocolViolation = "08P01";
        public static string TriggeredActionException = "09000";
        public static string FeatureNotSupported = "0A000";
        public static string InvalidTransactionInitiation = "0B000";
        public static string LocatorException = "0F000";
        public static string InvalidLocatorSpecification = "0F001";
        public static string InvalidGrantor = "0L000";
        public static string InvalidGrantOperation = "0LP01";
        public static string InvalidRoleSpecification = "0P000";
        public static string DiagnosticsException = "0Z000";
        public static string StackedDiagnosticsAccessedWithoutActiveHandler = "0Z002";
        public static string CaseNotFound = "20000";
        public static string CardinalityViolation = "21000";
        /// <summary>
        /// Class "22" is the largest group in this list, running from "22000" to "22P06". Its
        /// subclasses mix digits and letters, such as "22012", "2201B" and "2202E", so they do not
        /// form a continuous numeric run.
        /// </summary>
        public static string DataException = "22000";
        public static string StringDataRightTruncationException = "22001";
        public static string NullValueNoIndicatorParameter = "22002";
        public static string NumericValueOutOfRange = "22003";
        /// <summary>
        /// NullValueNotAllowedException "22004" and NullValueNotAllowed "39004" carry the same
        /// condition in the data exception class and the external routine invocation class. The
        /// Exception suffix marks the "22" one.
        /// </summary>
        public static string NullValueNotAllowedException = "22004";
        public static string ErrorInAssignment = "22005";
        public static string InvalidDatetimeFormat = "22007";
        public static string DatetimeFieldOverflow = "22008";
        public static string InvalidTimeZoneDisplacementValue = "22009";
        public static string EscapeCharacterConflict = "2200B";
        public static string InvalidUseOfEscapeCharacter = "2200C";
        public static string InvalidEscapeOctet = "2200D";
        public static string ZeroLengthCharacterString = "2200F";
        public static string MostSpecificTypeMismatch = "2200G";
        public static string NotAnXmlDocument = "2200L";
        public static string InvalidXmlDocument = "2200M";
        public static string InvalidXmlContent = "2200N";
        public static string InvalidXmlComment = "2200S";
        public static string InvalidXmlProcessingInstruction = "2200T";
        public static string InvalidIndicatorParameterValue = "22010";
        public static string SubstringError = "22011";
        public static string DivisionByZero = "22012";
        public static string InvalidArgumentForNtileFunction = "22014";
        public static string IntervalFieldOverflow = "22015";
        public static string InvalidArgumentForNthValueFunction = "22016";
        public static string InvalidCharacterValueForCast = "22018";
        public static string InvalidEscapeCharacter = "22019";
        public static string InvalidRegularExpression = "2201B";
        public static string InvalidArgumentForLogarithm = "2201E";
        public static string InvalidArgumentForPowerFunction = "2201F";
        public static string InvalidArgumentForWidthBucketFunction = "2201G";
        public static string InvalidRowCountInLimitClause = "2201W";
        public static string InvalidRowCountInResultOffsetClause = "2201X";
        public static string InvalidLimitValue = "22020";
        public static string CharacterNotInRepertoire = "22021";
        public static string IndicatorOverflow = "22022";
        public static string InvalidParameterValue = "22023";
        public static string UnterminatedCString = "22024";
        public static string InvalidEscapeSequence = "22025";
        public static string StringDataLengthMismatch = "22026";
        public static string TrimError = "22027";
        public static string ArraySubscriptError = "2202E";
        public static string FloatingPointException = "22P01";
        public static string InvalidTextRepresentation = "22P02";
        public static string InvalidBinaryRepresentation = "22P03";
        public static string BadCopyFileFormat = "22P04";
        public static string UntranslatableCharacter = "22P05";
        public static string NonstandardUseOfEscapeCharacter = "22P06";
        /// <summary>
        /// Integrity constraint codes are sparse. "23001" is followed by "23502", "23503", "23505",
        /// "23514" and "23P01", so a caught violation has to be matched against the exact field,
        /// such as UniqueViolation or ForeignKeyViolation, rather than a numeric range.
        /// </summary>
        public static string IntegrityConstraintViolation = "23000";
        public static string RestrictViolation = "23001";
        public static string NotNullViolation = "23502";
        public static string ForeignKeyViolation = "23503";
        public static string UniqueViolation = "23505";
        public static string CheckViolation = "23514";
        public static string ExclusionViolation = "23P01";
        public static string InvalidCursorState = "24000";
        /// <summary>
        /// Class "25" covers statements issued in the wrong transaction state. It includes
        /// InFailedSqlTransaction "25P02" and NoActiveSqlTransaction "25P01", which share the "25"
        /// prefix with the numbered subclasses.
        /// </summary>
        public static string InvalidTransactionState = "25000";
        public static string ActiveSqlTransaction = "25001";
        public static string BranchTransactionAlreadyActive = "25002";
        public static string InappropriateAccessModeForBranchTransaction = "25003";
        public static string InappropriateIsolationLevelForBranchTransaction = "25004";
        public static string NoActiveSqlTransactionForBranchTransaction = "25005";
        public static string ReadOnlySqlTransaction = "25006";
        public static string SchemaAndDataStatementMixingNotSupported = "25007";
        public static string HeldCursorRequiresSameIsolationLevel = "25008";
        public static string NoActiveSqlTransaction = "25P01";
        public static string InFailedSqlTransaction = "25P02";
        public static string InvalidSqlStatementName = "26000";
        public static string TriggeredDataChangeViolation = "27000";
        public static string InvalidAuthorizationSpecification = "28000";
        public static string InvalidPassword = "28P01";
        public static string DependentPrivilegeDescriptorsStillExist = "2B000";
        public static string DependentObjectsStillExist = "2BP01";
        public static string InvalidTransactionTermination = "2D000";
        public static string SqlRoutineException = "2F000";
        /// <summary>
        /// ModifyingSqlDataNotPermitted "2F002" and ModifyingSqlDataNotPermittedExternal "38002"
        /// share a condition name across classes "2F" and "38". The same pairing holds for the two
        /// codes after this one. The External suffix marks the "38" copies, whose last three
        /// characters match their "2F" counterparts.
        /// </summary>
        public static string ModifyingSqlDataNotPermitted = "2F002";
        public static string ProhibitedSqlStatementAttempted = "2F003";
        public static string ReadingSqlDataNotPermitted = "2F004";
        public static string FunctionExecutedNoReturnStatement = "2F005";
        public static string InvalidCursorName = "34000";
        public static string ExternalRoutineException = "38000";
        public static string ContainingSqlNotPermitted = "38001";
        public static string ModifyingSqlDataNotPermittedExternal = "38002";
        public static string ProhibitedSqlStatementAttemptedExternal = "38003";
        public static string ReadingSqlDataNotPermittedExternal = "38004";
        public static string ExternalRoutineInvocationException = "39000";
        public static string InvalidSqlstateReturned = "39001";
        public static string NullValueNotAllowed = "39004";
        public static string TriggerProtocolViolated = "39P01";
        public static string SrfProtocolViolated = "39P02";
        public static string SavepointException = "3B000";
        public static string InvalidSavepointSpecification = "3B001";
        public static string InvalidCatalogName = "3D000";
        public static string InvalidSchemaName = "3F000";
        public static string TransactionRollback = "40000";
        /// <summary>
        /// SerializationFailure "40001" and DeadlockDetected "40P01" both begin with "40", so a
        /// check against ClassTransactionRollback matches both. Comparing with these fields
        /// separates them.
        /// </summary>
        public static string SerializationFailure = "40001";
        public static string TransactionIntegrityConstraintViolation = "40002";
        public static string StatementCompletionUnknown = "40003";
        public static string DeadlockDetected = "40P01";
        /// <summary>
        /// Class "42" groups malformed statements and references to missing or duplicate objects.
        /// It mixes numeric subclasses, such as UndefinedColumn "42703", with "P" subclasses, such
        /// as UndefinedTable "42P01" and DuplicateTable "42P07".
        /// </summary>
        public static string SyntaxErrorOrAccessRuleViolation = "42000";
        public static string InsufficientPrivilege = "42501";
        public static string SyntaxError = "42601";
        public static string InvalidName = "42602";
        public static string InvalidColumnDefinition = "42611";
        public static string NameTooLong = "42622";
        public static string DuplicateColumn = "42701";
        public static string AmbiguousColumn = "42702";
        public static string UndefinedColumn = "42703";
        public static string UndefinedObject = "42704";
        public static string DuplicateObject = "42710";
        public static string DuplicateAlias = "42712";
        public static string DuplicateFunction = "42723";
        public static string AmbiguousFunction = "42725";
        public static string GroupingError = "42803";
        public static string DatatypeMismatch = "42804";
        public static string WrongObjectType = "42809";
        public static string InvalidForeignKey = "42830";
        public static string CannotCoerce = "42846";
        public static string UndefinedFunction = "42883";
        public static string ReservedName = "42939";
        /// <summary>
        /// UndefinedTable "42P01" and DuplicateTable "42P07" share the class "42" with plain syntax
        /// errors such as "42601". Telling a missing table from a malformed statement therefore
        /// needs the full code, not the class.
        /// </summary>
        public static string UndefinedTable = "42P01";
        public static string UndefinedParameter = "42P02";
        public static string DuplicateCursor = "42P03";
        public static string DuplicateDatabase = "42P04";
        public static string DuplicatePreparedStatement = "42P05";
        public static string DuplicateSchema = "42P06";
        public static string DuplicateTable = "42P07";
        public static string AmbiguousParameter = "42P08";
        public static string AmbiguousAlias = "42P09";
        public static string InvalidColumnReference = "42P10";
        public static string InvalidCursorDefinition = "42P11";
        public static string InvalidDatabaseDefinition = "42P12";
        public static string InvalidFunctionDefinition = "42P13";
        public static string InvalidPreparedStatementDefinition = "42P14";
        public static string InvalidSchemaDefinition = "42P15";
        public static string InvalidTableDefinition = "42P16";
        public static string InvalidObjectDefinition = "42P17";
        public static string IndeterminateDatatype = "42P18";
        public static string InvalidRecursion = "42P19";
        public static string WindowingError = "42P20";
        public static string CollationMismatch = "42P21";
        public static string IndeterminateCollation = "42P22";
        public static string WithCheckOptionViolation = "44000";
        public static string InsufficientResources = "53000";
        /// <summary>
        /// The insufficient resources subclasses step by hundreds ("53100", "53200", "53300",
        /// "53400") rather than by one. Only exact string matches identify DiskFull, OutOfMemory,
        /// TooManyConnections or ConfigurationLimitExceeded.
        /// </summary>
        public static string DiskFull = "53100";
        public static string OutOfMemory = "53200";
        public static string TooManyConnections = "53300";
        public static string ConfigurationLimitExceeded = "53400";
        public static string ProgramLimitExceeded = "54000";
        public static string StatementTooComplex = "54001";
        public static string TooManyColumns = "54011";
        public static string TooManyArguments = "54023";
        public static string ObjectNotInPrerequisiteState = "55000";
        public static string ObjectInUse = "55006";
        public static string CantChangeRuntimeParam = "55P02";
        public static string LockNotAvailable = "55P03";
        public static string OperatorIntervention = "57000";
        /// <summary>
        /// QueryCanceled "57014" shares class "57" with the shutdown codes "57P01" to "57P04". A
        /// check on ClassOperatorIntervention alone cannot tell a cancelled statement from a server
        /// going down.
        /// </summary>
        public static string QueryCanceled = "57014";
        public static string AdminShutdown = "57P01";
        public static string CrashShutdown = "57P02";
        public static string CannotConnectNow = "57P03";
        public static string DatabaseDropped = "57P04";
        public static string SystemError = "58000";
        public static string IoError = "58030";
        public static string UndefinedFile = "58P01";
        public static string DuplicateFile = "58P02";
        public static string ConfigFileError = "F0000";
        public static string LockFileExists = "F0001";
        /// <summary>
        /// The foreign data wrapper codes all start with "HV". Their subclasses run through digits
        /// and letters ("HV000" to "HV00R", then "HV010" to "HV091"), with gaps between them.
        /// </summary>
        public static string FdwError = "HV000";
        public static string FdwOutOfMemory = "HV001";
        public static string FdwDynamicParameterValueNeeded = "HV002";
        public static string FdwInvalidDataType = "HV004";
        public static string FdwColumnNameNotFound = "HV005";
        public static string FdwInvalidDataTypeDescriptors = "HV006";
        public static string FdwInvalidColumnName = "HV007";
        public static string FdwInvalidColumnNumber = "HV008";
        public static string FdwInvalidUseOfNullPointer = "HV009";
        public static string FdwInvalidStringFormat = "HV00A";
        public static string FdwInvalidHandle = "HV00B";
        public static string FdwInvalidOptionIndex = "HV00C";
        public static string FdwInvalidOptionName = "HV00D";
        public static string FdwOptionNameNotFound = "HV00J";
        public static string FdwReplyHandle = "HV00K";
        public static string FdwUnableToCreateExecution = "HV00L";
        public static string FdwUnableToCreateReply = "HV00M";
        public static string FdwUnableToEstablishConnection = "HV00N";
        public static string FdwNoSchemas = "HV00P";
        public static string FdwSchemaNotFound = "HV00Q";
        public static string FdwTableNotFound = "HV00R";
        public static string FdwFunctionSequenceError = "HV010";
        public static string FdwTooManyHandles = "HV014";
        public static string FdwInconsistentDescriptorInformation = "HV021";
        public static string FdwInvalidAttributeValue = "HV024";
        public static string FdwInvalidStringLengthOrBufferLength = "HV090";
        public static string FdwInvalidDescriptorFieldIdentifier = "HV091";
        /// <summary>
        /// Class "P0" holds PL/pgSQL errors, from the generic "P0000" to NoDataFound "P0002" and
        /// TooManyRows "P0003". All of them are matched by ClassPlPgsqlError.
        /// </summary>
        public static string PlpgsqlError = "P0000";
        public static string RaiseException = "P0001";
        public static string NoDataFound = "P0002";
        public static string TooManyRows = "P0003";
        /// <summary>
        /// Class "XX" ends the list with InternalError and the two corruption codes, "XX001" and
        /// "XX002", which share the "XX" prefix with the generic "XX000".
        /// </summary>
        public static string InternalError = "XX000";
        public static string DataCorrupted = "XX001";
        public static string IndexCorrupted = "XX002";

        #endregion
    }
}
