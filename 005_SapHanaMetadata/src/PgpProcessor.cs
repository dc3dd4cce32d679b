/*
 * Runs OpenPGP encoding and decoding for one owner. Settings live in fields, reached through
 * getters, setters and a configuration hook keyed by name. A public verb (Encrypt, Sign,
 * EncryptAndSign, VerifyDetached or Reset) calls Process with an operation code. Process opens the
 * input and output streams and, for encoding, picks the effective algorithms. It then takes one of
 * two paths: a streaming path that chains packet sinks or reads packets from a container, or an
 * in-memory path that builds and rewrites packet lists. Verification hashes are fed while literal
 * data passes and are checked when the matching signature packet is seen. Log text, progress,
 * recipients and signature results go to an optional listener taken from the owner. Only one
 * operation can run at a time, because currentOperation guards Process and is reset when it ends.
 */
namespace SapHana.Metadata {
    sealed class PgpProcessor : RecordWriterBase, IPgpHandler, IPgpOptions {
        /// <summary>
        /// Keys used to sign. FindDecryptionKey also searches this list, so a key that must decrypt
        /// a session key has to be here, not in encryptionKeys.
        /// </summary>
        private ObjectList signingKeys = new ObjectList();
        /// <summary>
        /// Recipient keys for encrypting. SelectAlgorithms and CreateSessionKeyPackets only use
        /// entries for which key.G() or key.q() returns true.
        /// </summary>
        private ObjectList encryptionKeys = new ObjectList();
        /// <summary>
        /// The list FindVerificationKey searches when a signature is checked: first by exact key
        /// id, then through wildcard entries.
        /// </summary>
        private ObjectList recipientKeys = new ObjectList();
        /// <summary>
        /// Armor header name/value pairs. Decoding fills the list from the armor it reads, and
        /// CopyHeaders writes the same list into any armor that encoding produces.
        /// </summary>
        private ObjectList headers = new ObjectList();
        private TextBuffer signatureHashAlgorithm = new TextBuffer();
        private TextBuffer passphrase = new TextBuffer();
        private TextBuffer symmetricAlgorithm = new TextBuffer();
        private TextBuffer compressionMethod = new TextBuffer();
        private TextBuffer inputMessage = new TextBuffer();
        private BufferState outputMessage = new BufferState();
        private TextBuffer inputFile = new TextBuffer();
        private TextBuffer outputFile = new TextBuffer();
        private TextBuffer detachedSignatureData = new TextBuffer();
        private TextBuffer publicKeyringFile = new TextBuffer();
        private TextBuffer secretKeyringFile = new TextBuffer();
        /// <summary>
        /// The three effective* buffers hold the names SelectAlgorithms chose for the current
        /// encode. While a buffer's u() is above zero, its getter returns it instead of the
        /// configured name.
        /// </summary>
        private TextBuffer effectiveSignatureHash = new TextBuffer();
        private TextBuffer effectiveSymmetricAlgorithm = new TextBuffer();
        private TextBuffer effectiveCompressionMethod = new TextBuffer();
        private TextBuffer pgpZipDir = new TextBuffer();
        private TextBuffer fileName = new TextBuffer();
        bool detachedSignature;
        bool clearSignature;
        bool armored;
        bool overwrite;
        bool closeInput;
        bool closeOutput;
        /// <summary>
        /// Streams used by the running operation. A stream set by the caller is kept across
        /// operations unless CloseStreams closes it and sets the field to null.
        /// </summary>
        ContentStream inputStream;
        ContentStream outputStream;
        /// <summary>
        /// These decide whether caller-supplied streams are closed after an operation. The
        /// constructor sets both to true, and ResetState does not touch them.
        /// </summary>
        bool closeInputAfterProcess;
        bool closeOutputAfterProcess;
        int logLevel;
        bool requireValidSignature;
        bool requireEncryption;
        bool requireSignature;
        bool signatureVerified;
        bool messageDecrypted;
        /// <summary>
        /// Holds 0 when idle. During Process it holds the operation code, which other methods
        /// branch on: 2 to 4 encode (3 and 4 sign, 2 and 4 encrypt), and 5 to 8 decode (5 and 7
        /// decrypt, 6 and 7 verify, 8 only reports recipients).
        /// </summary>
        int currentOperation;
        int compressionLevel;
        bool useMemoryMode;
        /// <summary>
        /// OpenStreams sets totalBytes from the input length, or to -1 when that length cannot be
        /// read. processedBytes is the running sum that UpdateProgress turns into a percentage.
        /// </summary>
        long totalBytes;
        long processedBytes;
        /// <summary>
        /// Minimum number of bytes FireProgress collects before it raises a progress event. With
        /// the default of 0, every call raises one.
        /// </summary>
        int progressThreshold;
        long pendingProgressBytes;
        bool autoSelectDsaHash;
        /// <summary>
        /// Bit mask given to ApplyOptionFlags. Its bits switch on automatic choice of compression,
        /// cipher and signature hash from key preferences.
        /// </summary>
        int optionFlags;
        bool autoSelectCompression;
        bool autoSelectEncryption;
        bool autoSelectSignatureHash;
        /// <summary>
        /// Packs the PGPZipDir directory into the input before encoding, and unpacks decoded output
        /// into that directory after decoding.
        /// </summary>
        DataSinkStream pgpZip;
        bool readFromProgressEvent;
        bool writeToProgressEvent;
        bool progressInputDone;
        bool allowEmptyInput;
        bool splitHeaders;
        bool recursiveDecode;
        /// <summary>
        /// Controls recursiveDecode for decoding: 1 forces it on, 2 forces it off, and 0 lets the
        /// decoder turn it on when an armor header contains "PGP Command Line".
        /// </summary>
        int recursiveDecryptMode;
        bool allowOldPacketType;
        bool forceV3Signature;
        bool useIntegrityProtection;
        bool requireIntegrityProtected;
        bool deleteOutputOnError;
        bool interrupted;
        int keySelectionMethod;
        string provider = "";
        int providerType;
        bool verifyHeaders;
        bool validateParams;
        /// <summary>
        /// Receives every Notify* call. It stays null when the owner does not implement
        /// IPgpEventListener, and then those calls do nothing.
        /// </summary>
        IPgpEventListener listener = null;
        /// <summary>
        /// Sets the options that ResetState leaves alone, then calls ResetState for the per-message
        /// defaults. Those options keep their values across later Reset calls.
        /// </summary>
        public PgpProcessor(object owner, object config) : base(config) {
            if (owner is IPgpEventListener) {
                listener = (IPgpEventListener)owner;
            }
            // The archive helper gets the same owner and config as this processor.
            pgpZip = new DataSinkStream(owner, config);
            useMemoryMode = false;
            allowOldPacketType = false;
            forceV3Signature = false;
            recursiveDecode = false;
            requireEncryption = false;
            requireSignature = false;
            requireIntegrityProtected = false;
            deleteOutputOnError = false;
            keySelectionMethod = 2;
            closeInputAfterProcess = true;
            closeOutputAfterProcess = true;
            recursiveDecryptMode = 0;
            progressThreshold = 0;
            pendingProgressBytes = 0;
            ResetState();
        }
        public bool GetArmored() {
            return armored;
        }
        public void SetArmored(bool value) {
            armored = value;
        }
        public void SetClearSignature(bool value) {
            clearSignature = value;
        }
        /// <summary>
        /// Returns the method SelectAlgorithms chose for the last encode while
        /// effectiveCompressionMethod.u() is above zero; otherwise it returns the configured name.
        /// GetSymmetricAlgorithmName and GetEffectiveSignatureHash follow the same rule.
        /// </summary>
        public string GetCompressionMethod() {
            if (effectiveCompressionMethod.u() > 0) {
                return effectiveCompressionMethod.i();
            }
            return GetCompressionMethodName();
        }
        public string GetCompressionMethodName() {
            return compressionMethod.i();
        }
        public void SetCompressionMethodName(string value) {
            compressionMethod.u(value);
        }
        public void SetDetachedSignature(bool value) {
            detachedSignature = value;
        }
        public string GetPassphrase() {
            return passphrase.i();
        }
        public void SetPassphrase(string value) {
            passphrase.u(value);
        }
        public string GetSymmetricAlgorithmName() {
            if (effectiveSymmetricAlgorithm.u() > 0) {
                return effectiveSymmetricAlgorithm.i();
            }
            return GetSymmetricAlgorithm();
        }
        public string GetSymmetricAlgorithm() {
            return symmetricAlgorithm.i();
        }
        public void SetSymmetricAlgorithm(string value) {
            symmetricAlgorithm.u(value);
        }
        public void SetOverwriteOutput(bool value) {
            overwrite = value;
        }
        /// <summary>
        /// Bit 1 turns on automatic compression, bit 2 automatic cipher, bit 4 automatic signature
        /// hash. For example, 6 turns on cipher and hash selection and leaves compression as
        /// configured.
        /// </summary>
        public void SetOptionFlags(int value) {
            optionFlags = value;
            ApplyOptionFlags(optionFlags);
        }
        public bool GetAllowOldPacketType() {
            return allowOldPacketType;
        }
        public void SetAllowOldPacketType(bool value) {
            allowOldPacketType = value;
        }
        public bool GetForceV3Signature() {
            return forceV3Signature;
        }
        public void SetForceV3Signature(bool value) {
            forceV3Signature = value;
        }
        public bool GetRequireIntegrityProtected() {
            return requireIntegrityProtected;
        }
        public void SetRequireIntegrityProtected(bool value) {
            requireIntegrityProtected = value;
        }
        public bool GetRequireEncryption() {
            return requireEncryption;
        }
        public void SetRequireEncryption(bool value) {
            requireEncryption = value;
        }
        public bool GetRequireSignature() {
            return requireSignature;
        }
        public void SetRequireSignature(bool value) {
            requireSignature = value;
        }
        public int GetKeySelectionMethod() {
            return keySelectionMethod;
        }
        public void SetKeySelectionMethod(int value) {
            keySelectionMethod = value;
        }
        public ObjectList GetSigningKeys() {
            return signingKeys;
        }
        public ObjectList GetEncryptionKeys() {
            return encryptionKeys;
        }
        public ObjectList GetRecipientKeys() {
            return recipientKeys;
        }
        public void SetInputMessage(byte[] value) {
            inputMessage.P(value);
        }
        /// <summary>
        /// Filled in CloseStreams when output went to the in-memory buffer, or added to by
        /// OnWriteProgress when output goes to progress events.
        /// </summary>
        public byte[] GetOutputMessage() {
            return outputMessage.e();
        }
        public void SetOutputMessage(byte[] value) {
            outputMessage.i(value);
        }
        public void SetInputFilePath(string value) {
            inputFile.u(value);
        }
        public void SetOutputFilePath(string value) {
            outputFile.u(value);
        }
        public string GetSignatureHashAlgorithm() {
            return signatureHashAlgorithm.i();
        }
        public void SetSignatureHashAlgorithmName(string value) {
            signatureHashAlgorithm.u(value);
        }
        public string GetEffectiveSignatureHash() {
            if (effectiveSignatureHash.u() > 0) {
                return effectiveSignatureHash.i();
            }
            return GetSignatureHashAlgorithm();
        }
        /// <summary>
        /// Stores the value, then checks three things: the stored text has at least two units, its
        /// first two units pass PgpUtilities.jm, and pF does not report it as an existing file.
        /// When all three hold, the buffer is refilled from PgpUtilities.KG(value, ...) instead of
        /// the raw string.
        /// </summary>
        public void AddDetachedSignature(string value) {
            detachedSignatureData.u(value);
            if (detachedSignatureData.u() >= 2 && PgpUtilities.jm(detachedSignatureData.HT(0)) && PgpUtilities.jm(detachedSignatureData.HT(1)) && !PgpUtilities.pF(detachedSignatureData.i())) {
                detachedSignatureData.B();
                PgpUtilities.KG(value, detachedSignatureData);
            }
        }
        public override int GetLogLevel() {
            return logLevel;
        }
        public override void SetLogLevel(int value) {
            logLevel = value;
        }
        /// <summary>
        /// The secure exchange's settings PGPProvider, PGPProviderType, VerifyHeaders and
        /// ValidatePGPParams: kept here and read back; the processing itself is always this class's.
        /// </summary>
        public string GetProvider() {
            return provider;
        }
        /// <summary>
        /// Null is stored as an empty string, so GetProvider never returns null.
        /// </summary>
        public void SetProvider(string value) {
            provider = value ?? "";
        }
        public int GetProviderType() {
            return providerType;
        }
        public void SetProviderType(int value) {
            providerType = value;
        }
        public bool IsVerifyHeaders() {
            return verifyHeaders;
        }
        public void SetVerifyHeaders(bool value) {
            verifyHeaders = value;
        }
        public bool IsValidateParams() {
            return validateParams;
        }
        public void SetValidateParams(bool value) {
            validateParams = value;
        }
        /// <summary>The bytes of the file to process: they replace any input file path.</summary>
        public void SetFileBytes(byte[] value) {
            // The path must be cleared because OpenStreams reads from inputFile in preference to
            // inputMessage. Without this step, an earlier path would still be the input.
            inputFile.B();
            inputMessage.P(value);
        }
        public void Encrypt() {
            Process(2);
        }
        /// <summary>
        /// Reset also goes through Process, so it is refused with error 129 while another operation
        /// is running. It skips OpenStreams and only calls ResetState.
        /// </summary>
        public void Reset() {
            Process(1);
        }
        public void Sign() {
            Process(3);
        }
        public void EncryptAndSign() {
            Process(4);
        }
        public void VerifyDetached() {
            Process(6);
        }
        /// <summary>
        /// Each branch tests a setting name with request.L. When request.J() is true the branch
        /// returns the current value as text; otherwise it stores request.q(), request.A() or
        /// request.H(). A handled name returns an empty string, and any other name goes to the base
        /// class.
        /// </summary>
        protected internal override string ApplyConfigurationSetting(ArgumentReader request) {
            // When request.J() is true this condition fails, so the request is tested against the
            // later names and, if none match, ends up in the base class.
            if (request.L("DetachedSignatureData") && !request.J()) {
                AddDetachedSignature(request.q());
            } else if (request.L("VersionHeader")) {
                if (request.J()) {
                    return PgpUtilities.R();
                }
                // VersionHeader, KeyIdLength, UseFipsCompliantAlgorithms and UsePlatformAES are
                // stored on the PgpUtilities type rather than on this instance, so setting them
                // affects every processor in the process.
                PgpUtilities.q(request.q());
            } else if (request.L("KeyIdLength")) {
                if (request.J()) {
                    return "" + PgpUtilities.geo;
                }
                // Only 8 is kept; any other number becomes 4. For example, 16 and 0 both store 4.
                PgpUtilities.geo = request.H() == 8 ? 8 : 4;
            } else if (request.L("CloseInputStreamAfterProcess") || request.L("CloseInputStreamAfterProcessing")) {
                if (request.J()) {
                    return "" + closeInputAfterProcess;
                }
                closeInputAfterProcess = request.A();
            } else if (request.L("CloseOutputStreamAfterProcess") || request.L("CloseOutputStreamAfterProcessing")) {
                if (request.J()) {
                    return "" + closeOutputAfterProcess;
                }
                closeOutputAfterProcess = request.A();
            } else if (request.L("RequireValidSignature")) {
                if (request.J()) {
                    return "" + requireValidSignature;
                }
                requireValidSignature = request.A();
            } else if (request.L("")) {
                if (request.J()) {
                    return GetPassphrase();
                }
                SetPassphrase(request.q());
            } else if (request.L("LogLevel")) {
                if (request.J()) {
                    return "" + logLevel;
                }
                logLevel = request.H();
            } else if (request.L("CompressionLevel")) {
                if (request.J()) {
                    return "" + compressionLevel;
                }
                compressionLevel = request.H();
            } else if (request.L("UseMemoryMode")) {
                if (request.J()) {
                    return "" + useMemoryMode;
                }
                useMemoryMode = request.A();
            } else if (request.L("PublicKeyringFile")) {
                if (request.J()) {
                    return GetPublicKeyringFile();
                }
                // Goes through SetPublicKeyringFile, so the value "pubring.gpg" clears the field
                // and a later read returns "pubring.kbx".
                SetPublicKeyringFile(request.q());
            } else if (request.L("SecretKeyringFile")) {
                if (request.J()) {
                    return secretKeyringFile.i();
                }
                secretKeyringFile.u(request.q());
            } else if (request.L("AutoSelectDSASignatureHashAlgorithm") || request.L("EnsureValidDSASignatureHashAlgorithm")) {
                if (request.J()) {
                    return "" + autoSelectDsaHash;
                }
                autoSelectDsaHash = request.A();
            } else if (request.L("PGPZipDir")) {
                if (request.J()) {
                    return pgpZipDir.i();
                }
                pgpZipDir.u(request.q());
            } else if (request.L("ReadFromProgressEvent")) {
                if (request.J()) {
                    return "" + readFromProgressEvent;
                }
                readFromProgressEvent = request.A();
            } else if (request.L("WriteToProgressEvent")) {
                if (request.J()) {
                    return "" + writeToProgressEvent;
                }
                writeToProgressEvent = request.A();
            } else if (request.L("ProgressEventThreshold")) {
                if (request.J()) {
                    return "" + progressThreshold;
                }
                // Read by FireProgress. Bytes below this total are held back until later calls
                // reach it.
                progressThreshold = request.H();
            } else if (request.L("AllowEmptyInput")) {
                if (request.J()) {
                    return "" + allowEmptyInput;
                }
                allowEmptyInput = request.A();
            } else if (request.L("UseFipsCompliantAlgorithms")) {
                if (request.J()) {
                    return "" + PgpUtilities.Rb();
                }
                PgpUtilities.u(request.A());
            } else if (request.L("RecursiveDecryptMode")) {
                if (request.J()) {
                    return "" + recursiveDecryptMode;
                }
                recursiveDecryptMode = request.H();
            } else if (request.L("SplitHeaders")) {
                if (request.J()) {
                    return "" + splitHeaders;
                }
                splitHeaders = request.A();
            } else if (request.L("AllowOldPacketType")) {
                if (request.J()) {
                    return "" + GetAllowOldPacketType();
                }
                SetAllowOldPacketType(request.A());
            } else if (request.L("ForceV3Signature")) {
                if (request.J()) {
                    return "" + GetForceV3Signature();
                }
                SetForceV3Signature(request.A());
            } else if (request.L("RequireIntegrityProtectedPacket")) {
                if (request.J()) {
                    return "" + GetRequireIntegrityProtected();
                }
                SetRequireIntegrityProtected(request.A());
            } else if (request.L("DeleteOutputFileOnError")) {
                if (request.J()) {
                    return "" + deleteOutputOnError;
                }
                deleteOutputOnError = request.A();
            } else if (request.L("RequireEncryption")) {
                if (request.J()) {
                    return "" + GetRequireEncryption();
                }
                SetRequireEncryption(request.A());
            } else if (request.L("RequireSignature")) {
                if (request.J()) {
                    return "" + GetRequireSignature();
                }
                SetRequireSignature(request.A());
            } else if (request.L("Filename")) {
                if (request.J()) {
                    return "" + fileName.i();
                }
                fileName.u(request.q());
            } else if (request.L("KeySelectionMethod")) {
                if (request.J()) {
                    return "" + GetKeySelectionMethod();
                }
                SetKeySelectionMethod(request.H());
            } else if (request.L("UsePlatformAES")) {
                if (request.J()) {
                    return "" + PgpUtilities.RR();
                }
                PgpUtilities.W(request.A());
            } else {
                return base.ApplyConfigurationSetting(request);
            }
            return "";
        }
        /// <summary>
        /// Runs one operation end to end. Any ArchiveException is reported to the listener, the
        /// streams are closed with a failure flag, the guard is cleared, and then the same
        /// exception is thrown to the caller.
        /// </summary>
        void Process(int operation) {
            // A call made while another is inside Process is refused, for example from a listener
            // callback. The streams and per-operation fields are shared by every operation.
            if (currentOperation != 0) {
                throw new ArchiveException(129, PgpUtilities.ju(129));
            }
            ArchiveException error = null;
            try {
                currentOperation = operation;
                // Codes 0 and 1 need no streams. Every other code opens them inside the try, so a
                // failure while opening is reported and cleaned up like any other error.
                if (currentOperation != 0 && currentOperation != 1) {
                    OpenStreams();
                }
                switch (currentOperation) {
                    case 0:
                    case 1:
                        ResetState();
                        break;
                    case 2:
                    case 3:
                    case 4:
                        LogInfo("Starting PGP message encoding");
                        SelectAlgorithms();
                        if (useMemoryMode) {
                            EncodeInMemory();
                        } else {
                            EncodeStream();
                        }
                        LogInfo("Finished PGP message encoding");
                        break;
                    case 5:
                    case 6:
                    case 7:
                    case 8:
                        LogInfo("Starting PGP message decoding");
                        // Mode 2 forces recursion off and mode 1 forces it on. Mode 0 leaves the
                        // decision to DecodeStream or DecodeInMemory, which look at the armor
                        // headers.
                        if (recursiveDecryptMode == 2) {
                            recursiveDecode = false;
                        } else if (recursiveDecryptMode == 1) {
                            recursiveDecode = true;
                        }
                        // Both flags are cleared before decoding, so CheckRequirements judges only
                        // this run and not an earlier message.
                        signatureVerified = false;
                        messageDecrypted = false;
                        if (useMemoryMode) {
                            DecodeInMemory();
                        } else {
                            DecodeStream();
                        }
                        // Runs only when decoding did not throw. A message that decoded without
                        // being decrypted or signed fails here when RequireEncryption or
                        // RequireSignature is set.
                        CheckRequirements(currentOperation);
                        LogInfo("Finished PGP message decoding");
                        break;
                }
            } catch (ArchiveException ex) {
                // Only ArchiveException is captured. Any other exception passes through the
                // finally block, which still closes the streams, but with failed set to false and
                // without ReportError.
                error = ex;
            } finally {
                if (error != null) {
                    ReportError(error.H(), error.L());
                }
                // Streams are closed even after an error. The failed flag lets CloseStreams delete
                // a partial output file when DeleteOutputFileOnError is set.
                if (currentOperation != 0 && currentOperation != 1) {
                    CloseStreams(error != null);
                }
                // Cleared last, so the next call to Process is accepted even after a failure.
                currentOperation = 0;
            }
            // Thrown again only after cleanup, so the caller sees the original exception and its
            // code. An exception thrown by CloseStreams inside the finally block replaces it.
            if (error != null) {
                throw error;
            }
        }
        /// <summary>
        /// Restores the per-message defaults: SHA256 hash, AES128 cipher, zip compression, log
        /// level 1, compression level 4, valid signatures required, headers split, integrity
        /// protection on. Some values keep whatever they had: the fields set only in the
        /// constructor, the input and output streams, the provider settings, detachedSignatureData
        /// and recursiveDecode.
        /// </summary>
        void ResetState() {
            currentOperation = 0;
            detachedSignature = false;
            clearSignature = false;
            signatureHashAlgorithm.u("SHA256");
            passphrase.B();
            symmetricAlgorithm.u("AES128");
            compressionMethod.u("zip");
            inputMessage.B();
            outputMessage.i();
            inputFile.B();
            outputFile.B();
            publicKeyringFile.B();
            secretKeyringFile.B();
            effectiveSignatureHash.B();
            effectiveSymmetricAlgorithm.B();
            effectiveCompressionMethod.B();
            pgpZipDir.B();
            pgpZip.Reset2();
            fileName.B();
            armored = false;
            overwrite = false;
            encryptionKeys.Clear();
            signingKeys.Clear();
            recipientKeys.Clear();
            headers.Clear();
            closeInput = false;
            closeOutput = false;
            logLevel = 1;
            // With this true, VerifySignature throws when the signer key is missing or the
            // signature fails, instead of only reporting the result.
            requireValidSignature = true;
            compressionLevel = 4;
            totalBytes = 0;
            processedBytes = 0;
            pendingProgressBytes = 0;
            autoSelectDsaHash = true;
            optionFlags = 0;
            autoSelectCompression = false;
            autoSelectEncryption = false;
            autoSelectSignatureHash = false;
            readFromProgressEvent = false;
            writeToProgressEvent = false;
            progressInputDone = false;
            allowEmptyInput = false;
            splitHeaders = true;
            // SelectAlgorithms may turn this off for a recipient key. The reset here is the only
            // place it turns back on.
            useIntegrityProtection = true;
            signatureVerified = false;
            messageDecrypted = false;
            interrupted = false;
        }
        /// <summary>
        /// Chooses the input and output and records whether each must be closed afterwards. Input
        /// order: progress event, then a stream already set, then the input file, then the
        /// inputMessage bytes. Output order: progress event, then a stream already set, then the
        /// output file, then an in-memory buffer.
        /// </summary>
        void OpenStreams() {
            TextBuffer message = new TextBuffer();
            totalBytes = processedBytes = 0;
            pendingProgressBytes = 0;
            progressInputDone = false;
            // Checked before anything is opened, so an existing file is left untouched. The check
            // is skipped when output goes to progress events or to a stream supplied by the
            // caller.
            if (!writeToProgressEvent && outputStream == null && outputFile.u() > 0 && !overwrite && (PgpUtilities.pF(outputFile.i()))) {
                throw new ArchiveException(135, "OutputFile already exists and Overwrite is False.");
            }
            // For the encode codes, the directory is packed first and the result becomes the input
            // read below. The archive goes to the input file path when one is set, and into
            // inputMessage otherwise.
            if (pgpZipDir.u() > 0) {
                if (currentOperation == 2 || currentOperation == 3 || currentOperation == 4) {
                    // The packed archive is written to inputFile, so an existing file there is
                    // refused unless Overwrite is set, like the output file above.
                    if (inputFile.u() > 0 && !overwrite && (PgpUtilities.pF(inputFile.i()))) {
                        throw new ArchiveException(135, "PGPZip temp file already exists and Overwrite is False.");
                    }
                    pgpZip.Reset2();
                    pgpZip.D(overwrite);
                    message.u("Starting to compress PGPZip files \"");
                    message.H(pgpZipDir.i());
                    message.H("\" to ");
                    if (inputFile.u() > 0) {
                        pgpZip.ExtractTo(inputFile.i());
                        message.H("\"");
                        message.H(inputFile.i());
                        message.H("\"");
                    } else {
                        // inputMessage is emptied and made the archive sink, so the
                        // ByteArrayInputStream created below reads the packed bytes.
                        inputMessage.B();
                        pgpZip.SetSink(inputMessage);
                        message.H("memory");
                    }
                    LogInfo(message.i());
                    pgpZip.AddFromList(pgpZipDir.i());
                    pgpZip.SaveArchive();
                    LogInfo("Finished compressing PGPZip files");
                }
            }
            // Both flags are cleared first, so only the branches below decide what CloseStreams
            // will close.
            closeInput = closeOutput = false;
            // The progress input stream is given this processor. It counts as opened here, so it
            // is always closed afterwards.
            if (readFromProgressEvent) {
                LogVerbose("Starting to read data from Progress event");
                inputStream = new PgpProgressInputStream(this);
                closeInput = true;
            } else if (inputStream == null) {
                if (inputFile.u() > 0) {
                    try {
                        LogInfo("Starting to read data from \"" + inputFile.i() + "\"");
                        inputStream = new FileContentStream(inputFile.i());
                    } catch (System.IO.FileNotFoundException ex) {
                        throw new ArchiveException(115, "An I/O exception has occurred: " + ArchiveException.H(ex));
                    }
                } else {
                    LogVerbose("Starting to read data from InputMessage property");
                    inputStream = new ByteArrayInputStream(inputMessage.q());
                }
                closeInput = true;
            } else {
                LogVerbose("Starting to read data from InputStream property");
                // A stream the caller supplied is closed only if CloseInputStreamAfterProcess is
                // set, which is the default.
                closeInput = closeInputAfterProcess;
            }
            // Any failure in xI sets totalBytes to -1. UpdateProgress then reports -1 percent for
            // the whole operation, because it computes percentages only when totalBytes is above
            // zero.
            try {
                totalBytes = inputStream.xI();
            } catch (System.Exception) {
                totalBytes = -1;
            }
            // Output to progress events takes precedence over an outputStream already set, and
            // that stream is left open.
            if (writeToProgressEvent) {
                LogVerbose("Starting to write data to Progress event");
                outputStream = new PgpProgressOutputStream(this);
                closeOutput = true;
                return;
            }
            if (outputStream == null) {
                if (outputFile.u() > 0) {
                    try {
                        LogInfo("Starting to write data to \"" + outputFile.i() + "\"");
                        outputStream = new PathContentStream(outputFile.i());
                    } catch (System.IO.FileNotFoundException ex) {
                        throw new ArchiveException(116, "An I/O exception has occurred: " + ArchiveException.H(ex));
                    }
                } else {
                    LogVerbose("Starting to write data to OutputMessage property");
                    // The contents of this buffer are copied into outputMessage by CloseStreams
                    // before the buffer is closed.
                    outputStream = new MemoryBuffer2();
                }
                closeOutput = true;
                return;
            }
            LogVerbose("Starting to write data to OutputStream property");
            closeOutput = closeOutputAfterProcess;
        }
        /// <summary>
        /// Logs which source and target were used, closes the streams this operation owns, and
        /// stores in-memory output in outputMessage. On failure it can delete the output file. For
        /// the decode codes with PGPZipDir set, it unpacks the result into the directory.
        /// </summary>
        void CloseStreams(bool failed) {
            TextBuffer message = new TextBuffer();
            if (inputFile.u() > 0) {
                message.u("Finished reading data from file \"");
                message.H(inputFile.i());
                message.H("\"");
                LogInfo(message.i());
            } else {
                LogVerbose("Finished reading data");
            }
            if (outputFile.u() > 0) {
                message.u("Finished writing data to file \"");
                message.H(outputFile.i());
                message.H("\"");
                LogInfo(message.i());
            } else {
                LogVerbose("Finished writing data");
            }
            // The input is closed before the output. Each field is set to null after closing, so
            // the next OpenStreams builds a new stream.
            try {
                if (closeInput && inputStream != null) {
                    LogDebug("Closing input stream");
                    inputStream.xo();
                    inputStream = null;
                }
                if (closeOutput && outputStream != null) {
                    LogDebug("Closing output stream");
                    // The buffer's bytes are copied before xo is called, so GetOutputMessage
                    // returns the data of this operation.
                    if (outputStream is MemoryBuffer2) {
                        outputMessage.i(((MemoryBuffer2) outputStream).u());
                    }
                    outputStream.xo();
                    try {
                        // Deletes the file only when five things hold: DeleteOutputFileOnError is
                        // set, the operation failed, output was not sent to progress events, the
                        // stream was file-backed, and a path is set. Any exception from the delete
                        // is swallowed so it cannot replace the original error.
                        if (deleteOutputOnError & failed && !writeToProgressEvent && outputStream is PathContentStream && outputFile.u() > 0) {
                            PgpUtilities.ps(outputFile.i());
                        }
                    } catch (System.Exception) {
                    }
                    outputStream = null;
                }
            } catch (System.IO.IOException) {
                // An IOException while closing becomes error 116. Because CloseStreams runs in
                // Process's finally block, this replaces any error caught there.
                throw new ArchiveException(116, "Error writing data.");
            }
            if (pgpZipDir.u() > 0) {
                // Only codes 5, 6 and 7 unpack; code 8 only lists recipients. The archive is read
                // from the output file when a path was used, otherwise from the outputMessage
                // bytes.
                if (currentOperation == 5 || currentOperation == 6 || currentOperation == 7) {
                    pgpZip.Reset2();
                    pgpZip.D(overwrite);
                    pgpZip.SetBasePath(pgpZipDir.i());
                    message.u("Starting to extract PGPZip files from ");
                    if (outputFile.u() > 0) {
                        pgpZip.ExtractTo(outputFile.i());
                        message.H("\"");
                        message.H(outputFile.i());
                        message.H("\"");
                    } else {
                        pgpZip.WriteBytes(outputMessage.e());
                        message.H("memory");
                    }
                    message.H(" to \"");
                    message.H(pgpZipDir.i());
                    message.H("\"");
                    // If PrepareOperation throws ArchiveException, the exception is swallowed and
                    // no files are extracted. The decoded output is then the only result.
                    bool opened = false;
                    try {
                        pgpZip.PrepareOperation();
                        opened = true;
                    } catch (ArchiveException) {
                    }
                    if (opened) {
                        LogInfo(message.i());
                        pgpZip.Verify();
                        LogInfo("Finished extracting PGPZip files");
                    }
                }
            }
        }
        /// <summary>
        /// Starts by copying the configured names into the effective buffers. Then, only for the
        /// auto-selection options that are switched on, it replaces them with choices taken from
        /// key preferences. The effective values are what EncodeStream and EncodeInMemory read
        /// through the getters.
        /// </summary>
        void SelectAlgorithms() {
            effectiveSignatureHash.Hn(signatureHashAlgorithm);
            effectiveCompressionMethod.Hn(compressionMethod);
            effectiveSymmetricAlgorithm.Hn(symmetricAlgorithm);
            TextBuffer buffer = new TextBuffer();
            // The compression id starts from the configured name, so it stays as configured unless
            // a key preference replaces it below.
            byte compression = PgpUtilities.ks(GetCompressionMethodName());
            bool sign = currentOperation == 3 || currentOperation == 4;
            bool encrypt = currentOperation == 2 || currentOperation == 4;
            // A cipher name for which km returns 0 turns encryption off. EncodeStream and
            // EncodeInMemory apply the same rule.
            if (encrypt && PgpUtilities.km(GetSymmetricAlgorithm()) == 0) {
                encrypt = false;
            }
            if (sign) {
                // Every signing key that passes key.q() is consulted in list order, so the last
                // qualifying key decides. With two such keys, the second key's preferred hash and
                // compression win.
                if (autoSelectDsaHash || autoSelectSignatureHash || autoSelectCompression) {
                    byte hash = 0;
                    bool hasSigningKey = false;
                    for (int count = signingKeys.Count, index = 0; index < count; index++) {
                        PgpKey key = (PgpKey) signingKeys[index];
                        if (key.q()) {
                            hasSigningKey = true;
                            if (autoSelectSignatureHash) {
                                buffer.B();
                                key.K(buffer);
                                hash = (byte) buffer.HT(0);
                            }
                            // The signing key chooses compression only when nothing is encrypted.
                            // With encryption on, the recipient keys below choose it.
                            if (!encrypt && autoSelectCompression) {
                                buffer.B();
                                key.i(buffer);
                                compression = (byte) buffer.HT(0);
                            }
                            // hash carries over from one key to the next. When automatic hash
                            // choice is off, the first key's adjusted value is fed into
                            // PgpUtilities.W for the second key.
                            if (autoSelectDsaHash) {
                                if (hash == 0) {
                                    hash = PgpUtilities.jR(GetSignatureHashAlgorithm());
                                }
                                hash = PgpUtilities.W(key.J(), key.t(), hash);
                            }
                        }
                    }
                    // The effective hash changes only when at least one signing key qualified.
                    // Otherwise the configured name stays in place.
                    if ((autoSelectDsaHash || autoSelectSignatureHash) && hasSigningKey) {
                        effectiveSignatureHash.u(PgpUtilities.kX(hash));
                        buffer.u("Automatically selected signature hash algorithm: \"");
                        buffer.H(effectiveSignatureHash.i());
                        buffer.H("\"");
                        LogInfo(buffer.i());
                    }
                }
            }
            // As with signing, every qualifying recipient key is consulted, and the last one
            // decides the cipher and compression.
            if (encrypt) {
                byte cipher = 0;
                for (int count = encryptionKeys.Count, index = 0; index < count; index++) {
                    PgpKey key = (PgpKey) encryptionKeys[index];
                    if (key.G() || key.q()) {
                        if (autoSelectEncryption) {
                            buffer.B();
                            key.n(buffer);
                            cipher = (byte) buffer.HT(0);
                        }
                        if (autoSelectCompression) {
                            buffer.B();
                            key.i(buffer);
                            compression = (byte) buffer.HT(0);
                        }
                        // A single recipient key with key.H() equal to 0 turns integrity
                        // protection off for the whole message, when old packet types are allowed.
                        // The flag stays off until ResetState.
                        if (allowOldPacketType && key.H() == 0) {
                            useIntegrityProtection = false;
                        }
                    }
                }
                if (autoSelectEncryption) {
                    effectiveSymmetricAlgorithm.u(PgpUtilities.kR(cipher));
                    buffer.u("Automatically selected encryption algorithm: \"");
                    buffer.H(effectiveSymmetricAlgorithm.i());
                    buffer.H("\"");
                    LogInfo(buffer.i());
                }
            }
            // When no key was consulted, compression still holds the configured id, and kA turns
            // it back into a name for the effective buffer.
            if (autoSelectCompression) {
                effectiveCompressionMethod.u(PgpUtilities.kA(compression));
                buffer.u("Automatically selected compression method: \"");
                buffer.H(effectiveCompressionMethod.i());
                buffer.H("\"");
                LogInfo(buffer.i());
            }
        }
        /// <summary>
        /// Decodes from the input stream. With DetachedSignatureData set for codes 6 and 7, the
        /// signature is checked against the whole input. Otherwise the armor reader wraps the
        /// input, headers are collected, clear-signed text is checked as it streams, and everything
        /// else goes to ReadPackets.
        /// </summary>
        void DecodeStream() {
            bool detached = false;
            bool clearSigned = false;
            PgpArmorReader reader = new PgpArmorReader();
            headers.Clear();
            // DetachedSignatureData may hold either signature data or a file path. When pF reports
            // an existing file, the file's contents replace the path.
            if (detachedSignatureData != null && detachedSignatureData.u() > 0) {
                if (currentOperation == 6 || currentOperation == 7) {
                    detached = true;
                    LogInfo("Detached signature specified.");
                    if (PgpUtilities.pF(detachedSignatureData.i())) {
                        TextBuffer message = new TextBuffer();
                        message.u("Read deatched signature data from: \"");
                        message.H(detachedSignatureData.i(), detachedSignatureData.u());
                        message.H("\"");
                        LogInfo(message.i());
                        message.B();
                        PgpUtilities.B(detachedSignatureData.i(), message);
                        detachedSignatureData.Hn(message);
                    }
                    LogVerbose("Checking if detached signature is ASCII armored or not");
                    // pm decides from the first byte whether the signature is armored. Armored
                    // data is decoded first and must be of armor type 5, or error 119 is thrown.
                    if (PgpUtilities.pm(detachedSignatureData.q()[0])) {
                        LogVerbose("Detached signature is ASCII armored, starting to decode");
                        reader.m(detachedSignatureData, false);
                        LogVerbose("ASCII armored decoding complete");
                        if (reader.A() != 5) {
                            throw new ArchiveException(119, "Not a signature message.");
                        }
                        VerifyDetachedSignature(reader.C(), reader.D());
                    } else {
                        LogVerbose("Detached signature is not ASCII armored");
                        VerifyDetachedSignature(detachedSignatureData.q(), detachedSignatureData.u());
                    }
                    // Cleared after use. ResetState does not clear this buffer, so without this
                    // step the next verification would reuse the same signature.
                    detachedSignatureData.B();
                }
            }
            // The reader is attached to the input stream only when no detached signature was used.
            // In the detached case the input has already been read by VerifyDetachedSignature.
            if (!detached) {
                reader.L(this);
                reader.O(inputStream, allowEmptyInput);
            }
            // Type 99 marks input without armor. Headers are read only from armored input.
            if (reader.A() != 99) {
                LogVerbose("Starting to read message headers");
                for (int index = 0; index < reader.m(); index++) {
                    headers.Add(new HeaderField(reader.y(index), reader.B(index)));
                }
                LogVerbose("Finished reading message headers");
            }
            // In mode 0 recursion is turned on only when some header value contains "PGP Command
            // Line", and the search stops at the first match.
            if (recursiveDecryptMode == 0) {
                recursiveDecode = false;
                for (int count = reader.m(), index = 0; index < count; index++) {
                    TextBuffer header = new TextBuffer();
                    header.u(reader.B(index));
                    if (header.Hb("PGP Command Line") >= 0) {
                        recursiveDecode = true;
                        LogVerbose("Found special version header, will recursive decode the message.");
                        break;
                    }
                }
            }
            // Armor type 6 is a clear-signed message, which is checked here and output as text.
            // Type 5 holds only a signature, so a warning is logged.
            if (!detached && reader.A() != 99) {
                LogVerbose("Message is ASCII armored, starting to decode");
                if (reader.A() == 6) {
                    clearSigned = true;
                    VerifyClearSignatureStream(reader);
                } else if (reader.A() == 5) {
                    LogInfo("Warning: Not a signed message.");
                }
            }
            if (!detached && !clearSigned) {
                PgpRecursionState state = new PgpRecursionState();
                LogInfo("Starting to read packets");
                // The reader itself serves as the packet container. The flags come from the code:
                // code 8 lists recipients only, codes 5 and 7 decrypt, codes 6 and 7 verify.
                ReadPackets(reader, currentOperation == 8, currentOperation == 5 || currentOperation == 7, currentOperation == 6 || currentOperation == 7, state);
                LogInfo("Finished reading packets");
            }
        }
        /// <summary>
        /// Pulls packets one at a time from any container and acts on them according to
        /// messageType, which the first packet of each message sets. Encrypted, compressed and
        /// optionally literal contents are read by calling this method again with that packet as
        /// the container. state is shared across those calls: state.p gets hash algorithm ids,
        /// state.b the matching running hashes, and state.g rises for each one-pass packet and
        /// falls for each signature that closes one.
        /// </summary>
        void ReadPackets(PgpPacketContainer container, bool recipientsOnly, bool decrypt, bool verify, PgpRecursionState state) {
            int messageType = 0;
            ObjectList packets = new ObjectList();
            ObjectList pendingSignatures = new ObjectList();
            // Literal data is copied to the output and hashed in chunks of this size (128 KiB), so
            // memory use does not grow with the message size.
            byte[] buffer = new byte[131072];
            int previousCount = 0;
            for (;;) {
                previousCount = packets.Count;
                LogVerbose("Reading next packet");
                // PacketUtilities.y adds at most the next packet to packets. When the count does
                // not grow, the container is exhausted.
                PacketUtilities.y(container, packets);
                if (packets.Count <= previousCount) {
                    LogVerbose("No more packets");
                    break;
                }
                // The packet just added sits at the old count, because earlier packets stay in the
                // list for later key lookups.
                PgpObjectBase packet = (PgpObjectBase) packets[previousCount];
                LogPacket(packet);
                // The first packet classifies the message by OpenPGP tag: tags 1, 3, 9 and 18 mean
                // encrypted, 2 signed, 4 one-pass signed, 8 compressed, 11 literal. Marker packets
                // (tag 10) are skipped, and any other tag throws error 123.
                if (messageType == 0) {
                    if (packet.P() == 1 || packet.P() == 3 || packet.P() == 9 || packet.P() == 18) {
                        messageType = 1;
                        LogInfo("Found encrypted packet");
                    } else if (packet.P() == 2) {
                        messageType = 2;
                        LogInfo("Found signed packet");
                    } else if (packet.P() == 4) {
                        messageType = 5;
                        LogInfo("Found one-pass signature packet");
                    } else if (packet.P() == 8) {
                        messageType = 3;
                        LogInfo("Found compressed packet");
                    } else if (packet.P() == 11) {
                        messageType = 4;
                        LogInfo("Found literal packet");
                    } else if (packet.P() == 10) {
                        LogInfo("Skip marker packet");
                    } else {
                        throw new ArchiveException(123, "Unknown PGP message type");
                    }
                }
                switch (messageType) {
                    case 1:
                        TextBuffer keyId = new TextBuffer();
                        // Each public-key session packet is reported to the listener as soon as it
                        // is read, before any decryption is attempted.
                        if (packet.P() == 1) {
                            PgpEncryptedKeyPacket keyPacket = (PgpEncryptedKeyPacket) packet;
                            keyId.B();
                            PgpUtilities.KU(keyPacket.F(), 8, keyId);
                            OnRecipientInfo(keyId.i(), PgpUtilities.kF(keyPacket.L()));
                            continue;
                        } else {
                            if (packet.P() == 9 || packet.P() == 18) {
                                // When only recipients are wanted, the method returns at the first
                                // encrypted data packet and leaves that packet's content unread.
                                if (recipientsOnly) {
                                    return;
                                }
                                // The whole packets list is passed so that DecryptStreamPacket can
                                // find the session-key packets read before this data packet.
                                DecryptStreamPacket(packet, packets, recipientsOnly, decrypt, verify, state);
                                continue;
                            }
                        }
                        // Other packets in an encrypted message, such as passphrase packets (tag
                        // 3), stay in the list for DecryptStreamPacket.
                        continue;
                    case 2:
                    case 4:
                        if (packet.P() == 11) {
                            LogInfo("Starting to output message");
                            PgpLiteralDataPacket literal = (PgpLiteralDataPacket) packet;
                            // The literal body is first tried as a message of its own. On any
                            // exception, literal.F() is called before the body is copied out
                            // below.
                            if (recursiveDecode) {
                                try {
                                    LogInfo("trying to recursive decode.");
                                    PgpRecursionState nestedState = new PgpRecursionState();
                                    ReadPackets(literal, recipientsOnly, decrypt, verify, nestedState);
                                } catch (System.Exception) {
                                    LogInfo("Recursive decode fail, rolling back.");
                                    literal.F();
                                }
                            }
                            try {
                                int read = 0;
                                do {
                                    // wx returns -1 at the end, so a read of 0 bytes does not end
                                    // the loop.
                                    read = literal.wx(buffer, 131072);
                                    if (read > 0) {
                                        if (verify) {
                                            // When no hash has been started, one is started for
                                            // each algorithm in PgpUtilities.L(), with its id
                                            // added to state.p. Any later VerifyWithHash lookup
                                            // can then find a matching id.
                                            if (state.b.Count <= 0) {
                                                for (int hashIndex = 0; hashIndex < PgpUtilities.L().Length; hashIndex++) {
                                                    state.p.F(PgpUtilities.L()[hashIndex]);
                                                    PgpCipherState defaultHash = PgpUtilities.C(PgpUtilities.L()[hashIndex]);
                                                    state.b.Add(defaultHash);
                                                }
                                            }
                                            try {
                                                for (int stateIndex = 0; stateIndex < state.b.Count; stateIndex++) {
                                                    PgpUtilities.R((PgpCipherState) state.b[stateIndex], buffer, 0, read);
                                                }
                                            } catch (System.Security.Cryptography.CryptographicException cryptoError) {
                                                throw new ArchiveException(cryptoError);
                                            }
                                        }
                                        // Data is hashed before it is written, and each chunk goes
                                        // to the output as soon as it is read.
                                        outputStream.Yh(buffer, 0, read);
                                    }
                                } while (read >= 0);
                            } catch (System.IO.IOException ioError) {
                                throw new ArchiveException(ioError, 116, "Error writing data.");
                            }
                            // Stores the literal packet's name, which the Filename setting then
                            // returns.
                            fileName.u(literal.q());
                            LogInfo("Finished outputting message");
                            // Signatures that came before the literal were held back until now,
                            // when the hashes cover all the data. For example, a signature
                            // followed by a literal is checked here.
                            for (int signatureIndex = 0; signatureIndex < pendingSignatures.Count; signatureIndex++) {
                                LogInfo("Starting to verify message");
                                KeyPacket pendingSignature = (KeyPacket) pendingSignatures[signatureIndex];
                                VerifyWithHash(pendingSignature, state.p, state.b);
                                LogInfo("Finished verifying message");
                            }
                            pendingSignatures.Clear();
                            continue;
                        }
                        if (packet.P() != 2) {
                            continue;
                        }
                        if (verify) {
                            // A signature with no open one-pass packet is queued, and a hash of
                            // its algorithm is started so that the following literal data is
                            // hashed for it.
                            if (state.g <= 0) {
                                int hashAlgorithm = ((KeyPacket) packet).i();
                                pendingSignatures.Add(packet);
                                state.p.F((byte)(hashAlgorithm & 0xFF));
                                PgpCipherState signatureHash = PgpUtilities.C(hashAlgorithm);
                                state.b.Add(signatureHash);
                                continue;
                            }
                            LogInfo("Starting to verify message");
                            // Otherwise this signature closes the most recent one-pass packet. It
                            // is checked right away with the running hash found by its algorithm
                            // id.
                            state.g--;
                            KeyPacket signature = (KeyPacket) packet;
                            VerifyWithHash(signature, state.p, state.b);
                            LogInfo("Finished verifying message");
                            continue;
                        } else {
                            // Without verification, the signature is reported as error 119 but
                            // decoding goes on.
                            ReportError(119, "A signature was detected, but not verified.");
                            continue;
                        }
                    case 3:
                        if (packet.P() != 8) {
                            continue;
                        }
                        LogInfo("Starting to decompress message");
                        // The compressed packet is the container for the nested read, and state is
                        // passed along so hashes started outside keep running inside.
                        ReadPackets((CompressedDataPacket) packet, recipientsOnly, decrypt, verify, state);
                        LogInfo("Finished decompressing message");
                        continue;
                    // Type 5 leaves the switch to reach the one-pass handling below; every other
                    // case continues the loop.
                    case 5:
                        break;
                    default:
                        continue;
                }
                LogInfo("Found One-pass signature, starting to compute hash");
                // Each one-pass packet starts a hash of its algorithm and raises state.g. The
                // signature that closes it is expected after the literal.
                if (verify) {
                    state.g++;
                    PgpOnePassSignaturePacket onePass = (PgpOnePassSignaturePacket) packet;
                    state.p.F((byte)(onePass.m() & 0xFF));
                    PgpCipherState onePassHash = PgpUtilities.C(onePass.m());
                    state.b.Add(onePassHash);
                }
                // Resetting messageType makes the next packet, whether another one-pass packet or
                // the literal, be classified afresh.
                messageType = 0;
            }
            // A one-pass packet with no closing signature, or a queued signature with no literal
            // after it, throws error 134.
            if (state.g > 0 || pendingSignatures.Count > 0) {
                throw new ArchiveException(134, "Unsupported signature structure.");
            }
        }
        /// <summary>
        /// Finds the session key among the packets read so far, decrypts packet with it, and reads
        /// the decrypted contents through ReadPackets with the same state. The first pass allows
        /// only exact key id matches and passphrase packets; the second also allows wildcard keys.
        /// Each pass stops as soon as sessionKey.y() is above zero, so the first key that works is
        /// used.
        /// </summary>
        void DecryptStreamPacket(PgpObjectBase packet, ObjectList packets, bool recipientsOnly, bool decrypt, bool verify, PgpRecursionState state) {
            TextBuffer keyId = new TextBuffer();
            BufferState sessionKey = new BufferState();
            byte algorithm = 0;
            for (int index = 0; sessionKey.y() <= 0 && index < packets.Count; index++) {
                PgpObjectBase candidate = (PgpObjectBase) packets[index];
                if (candidate.P() == 1) {
                    PgpEncryptedKeyPacket keyPacket = (PgpEncryptedKeyPacket) candidate;
                    keyId.B();
                    PgpUtilities.KU(keyPacket.F(), 8, keyId);
                    PgpKey key = null;
                    key = FindDecryptionKey(keyId.i(), false);
                    if (key != null) {
                        key.Hm(this);
                        key.C(keyPacket);
                        sessionKey.W(keyPacket.A(), keyPacket.i());
                        algorithm = keyPacket.u();
                    }
                } else if (candidate.P() == 3 && !PgpUtilities.jq(GetPassphrase())) {
                    SymmetricKeyEncryptedSessionKeyPacket passphrasePacket = (SymmetricKeyEncryptedSessionKeyPacket) candidate;
                    passphrasePacket.DeriveSessionKey(GetPassphrase(), sessionKey);
                    algorithm = passphrasePacket.GetAlgorithm();
                }
            }
            TextBuffer message = new TextBuffer();
            message.u("Symmetric algorithm is: ");
            message.H(PgpUtilities.kR(algorithm));
            LogInfo(message.i());
            // The second pass runs only if the first found nothing. It retries the public-key
            // packets with wildcard keys allowed.
            for (int index = 0; sessionKey.y() <= 0 && index < packets.Count; index++) {
                PgpObjectBase candidate = (PgpObjectBase) packets[index];
                if (candidate.P() == 1) {
                    PgpEncryptedKeyPacket keyPacket = (PgpEncryptedKeyPacket) candidate;
                    keyId.B();
                    PgpUtilities.KU(keyPacket.F(), 8, keyId);
                    PgpKey key = null;
                    key = FindDecryptionKey(keyId.i(), true);
                    if (key != null) {
                        key.Hm(this);
                        key.C(keyPacket);
                        sessionKey.W(keyPacket.A(), keyPacket.i());
                    }
                }
            }
            // Error 130 is thrown when no key or passphrase produced a session key.
            if (sessionKey.y() <= 0) {
                throw new ArchiveException(130, "The required decryption key was not specified.");
            }
            // The cipher from the session-key packet must be in the PgpUtilities.W() list, the
            // same list encoding checks against.
            if (!PgpUtilities.KW(PgpUtilities.W(), algorithm)) {
                TextBuffer error = new TextBuffer();
                error.u("Unsupported symmetric algorithm: ");
                error.H(PgpUtilities.kR(algorithm));
                error.H(".");
                throw new ArchiveException(125, error.i());
            }
            LogVerbose("Decrypted packets:");
            // Tag 9 has no integrity check, so it is refused when RequireIntegrityProtectedPacket
            // is set. Tag 18 is read first and checked afterwards.
            if (packet.P() == 9) {
                if (requireIntegrityProtected) {
                    throw new ArchiveException(146, "Found data that is not encrypted with Symmetrically Encrypted Integrity Protected Data packet.");
                }
                SymmetricEncryptedDataPacket dataPacket = (SymmetricEncryptedDataPacket) packet;
                dataPacket.Decrypt(sessionKey.e(), sessionKey.y(), algorithm);
                ReadPackets(dataPacket, recipientsOnly, decrypt, verify, state);
            } else if (packet.P() == 18) {
                SymmetricEncryptedIntegrityPacket protectedPacket = (SymmetricEncryptedIntegrityPacket) packet;
                protectedPacket.DecryptPacket(sessionKey.e(), sessionKey.y(), algorithm);
                ReadPackets(protectedPacket, recipientsOnly, decrypt, verify, state);
                // The check runs after the nested ReadPackets has already written the content. A
                // failure here leaves that output in place unless DeleteOutputFileOnError removes
                // the file.
                protectedPacket.VerifyIntegrity();
            }
            // Read by CheckRequirements, which enforces RequireEncryption for codes 5 and 7.
            messageDecrypted = true;
        }
        /// <summary>
        /// Checks a clear-signed message while it streams. Hashes are started for the algorithms
        /// the armor lists, or for every default algorithm if it lists none. The signed text is
        /// hashed after conversion by PgpUtilities.u and written raw to the output. Then the
        /// signature block is collected and each signature is checked.
        /// </summary>
        void VerifyClearSignatureStream(PgpArmorReader reader) {
            TextBuffer message = new TextBuffer();
            TextBuffer hashNames = new TextBuffer();
            hashNames.u(reader.q());
            ObjectList hashes = new ObjectList();
            TextBuffer hashIds = new TextBuffer();
            // The list is split on commas. For "SHA1,SHA256": the first pass gives start 0, end 4,
            // name "SHA1"; end becomes 5. The second pass gives start 5; A returns below zero, so
            // end is 11 and the name is "SHA256". end becomes 12, which ends the loop.
            if (hashNames.u() > 0) {
                int end = 0;
                int start = 0;
                TextBuffer name = new TextBuffer();
                do {
                    start = end;
                    end = hashNames.A(",", start);
                    end = end < 0 ? hashNames.u() : end;
                    name.e(hashNames.Hu(start), end - start);
                    name.W();
                    hashIds.F(PgpUtilities.jR(name.i()));
                    PgpCipherState namedHash = PgpUtilities.C(PgpUtilities.jR(name.i()));
                    hashes.Add(namedHash);
                    end++;
                }
                while (end <= hashNames.u());
            } else {
                // With no names listed, a hash is started for every algorithm in PgpUtilities.L(),
                // so any signature that follows has a match.
                for (int index = 0; index < PgpUtilities.L().Length; index++) {
                    hashIds.F(PgpUtilities.L()[index]);
                    PgpCipherState defaultHash = PgpUtilities.C(PgpUtilities.L()[index]);
                    hashes.Add(defaultHash);
                }
            }
            byte[] buffer = new byte[131072];
            TextBuffer canonical = new TextBuffer();
            TextBuffer pending = new TextBuffer();
            int read = 0;
            do {
                try {
                    // The signed text is read with true. pending carries what is left of a chunk
                    // into the next one, so text split across chunk borders is converted as a
                    // whole.
                    read = reader.C(buffer, 131072, true);
                    if (read > 0) {
                        canonical.B();
                        PgpUtilities.u(buffer, read, false, canonical, pending);
                        for (int index = 0; index < hashes.Count; index++) {
                            PgpUtilities.R((PgpCipherState) hashes[index], canonical.q(), 0, canonical.u());
                        }
                        outputStream.Yh(buffer, 0, read);
                    } else {
                        TextBuffer rest = new TextBuffer();
                        PgpUtilities.v(pending, rest);
                        if (rest.u() > 0) {
                            for (int index = 0; index < hashes.Count; index++) {
                                PgpUtilities.K((PgpCipherState) hashes[index], rest.q(), rest.u());
                            }
                        }
                    }
                } catch (System.IO.IOException ioError) {
                    throw new ArchiveException(ioError, 116, "Error writing data.");
                } catch (System.Security.Cryptography.CryptographicException cryptoError) {
                    throw new ArchiveException(cryptoError);
                }
            } while (read >= 0);
            TextBuffer signatureData = new TextBuffer();
            // The second read, with false, collects the signature block that follows the text. It
            // is parsed as binary packets below.
            do {
                read = reader.C(buffer, 131072, false);
                if (read > 0) {
                    signatureData.L(buffer, read);
                }
            } while (read >= 0);
            ObjectList packets = new ObjectList();
            PacketUtilities.H(packets, signatureData.q(), signatureData.u());
            message.u("Packets in clear signature: count = ");
            message.v(packets.Count);
            LogVerbose(message.i());
            LogPackets(packets);
            // Each signature is matched to a hash by its algorithm id. VerifyWithHash throws error
            // 119 if the armor did not list that algorithm.
            for (int index = 0; index < packets.Count; index++) {
                PgpObjectBase packet = (PgpObjectBase) packets[index];
                if (packet.P() == 2) {
                    KeyPacket signature = (KeyPacket) packet;
                    VerifyWithHash(signature, hashIds, hashes);
                }
            }
        }
        /// <summary>
        /// Sets result to 0 for a valid signature, 1 for an invalid one, 2 when no key is found,
        /// and 3 when the signature is valid and key.vv().i(keyId) is true. The signature details
        /// are reported to the listener first.
        /// </summary>
        void VerifySignature(KeyPacket signature, PgpCipherState hash) {
            TextBuffer keyId = new TextBuffer();
            PgpUtilities.KU(signature.z(), 8, keyId);
            OnSignatureInfo(keyId.i(), PgpUtilities.kX(signature.i()), PgpUtilities.kF(signature.X()));
            // Starts at 2, so a missing key is reported as "required key could not be found".
            int result = 2;
            PgpKey key = null;
            key = FindVerificationKey(keyId.i());
            if (key != null) {
                bool valid = key.u(signature, keyId.i(), hash);
                result = valid ? 0 : 1;
                if (valid && key.vv().i(keyId.i())) {
                    result = 3;
                }
            }
            // When valid signatures are required, results 1 and 2 throw before OnSignatureResult
            // runs, so the listener never gets those results in that mode.
            if (requireValidSignature) {
                if (result == 2) {
                    throw new ArchiveException(114, "The required signer key could not be found.");
                } else if (result == 1) {
                    throw new ArchiveException(119, "The signature could not be verified.");
                }
            }
            // Only result 0 sets signatureVerified. A result of 3 therefore still fails
            // RequireSignature in CheckRequirements.
            OnSignatureResult(keyId.i(), result);
        }
        /// <summary>
        /// Parses the signature packets, reads the entire input through one hash per signature
        /// while copying it to the output, and then checks the signatures. The hashes are matched
        /// to the signatures by position.
        /// </summary>
        void VerifyDetachedSignature(byte[] data, int length) {
            ObjectList packets = new ObjectList();
            TextBuffer message = new TextBuffer();
            PacketUtilities.H(packets, data, length);
            message.u("Packets in detached signature: count = ");
            message.v(packets.Count);
            LogVerbose(message.i());
            LogPackets(packets);
            ObjectList hashes = new ObjectList();
            // Hashes are added in the same order as the tag 2 packets, which is the order the
            // hashIndex counter relies on below.
            for (int index = 0; index < packets.Count; index++) {
                PgpObjectBase packet = (PgpObjectBase) packets[index];
                if (packet.P() == 2) {
                    PgpCipherState hash = PgpUtilities.C(((KeyPacket) packet).i());
                    hashes.Add(hash);
                }
            }
            try {
                byte[] buffer = new byte[131072];
                bool hasData = false;
                int read = 0;
                // A read of 0 bytes or less ends the loop. OnBytesProcessed may throw error 301 in
                // the middle of the input.
                while ((read = inputStream.pN(buffer)) > 0) {
                    if (!hasData) {
                        hasData = true;
                    }
                    for (int index = 0; index < hashes.Count; index++) {
                        PgpUtilities.R((PgpCipherState) hashes[index], buffer, 0, read);
                    }
                    outputStream.Yh(buffer, 0, read);
                    OnBytesProcessed(read);
                }
                if (!allowEmptyInput && !hasData) {
                    throw new ArchiveException(141, PgpUtilities.ju(141));
                }
            } catch (System.IO.IOException ioError) {
                throw new ArchiveException(115, "An I/O exception has occurred: " + ArchiveException.H(ioError));
            } catch (System.Security.Cryptography.CryptographicException cryptoError) {
                throw new ArchiveException(cryptoError);
            }
            // hashIndex advances only on tag 2 packets, so the second signature gets the second
            // hash even when other packets sit between them.
            int hashIndex = 0;
            for (int index = 0; index < packets.Count; index++) {
                PgpObjectBase packet = (PgpObjectBase) packets[index];
                if (packet.P() == 2) {
                    KeyPacket signature = (KeyPacket) packet;
                    PgpCipherState signatureHash = (PgpCipherState) hashes[hashIndex++];
                    VerifySignature(signature, signatureHash);
                }
            }
        }
        /// <summary>
        /// Reads the whole message into memory before decoding. A detached signature takes the
        /// place of the message data; the input is read later by VerifyDetachedSignature. Armored
        /// data is decoded into binary and its headers are collected, and clear-signed or detached
        /// forms are handled on their own. Everything else is parsed into a packet list for
        /// ProcessPackets.
        /// </summary>
        void DecodeInMemory() {
            TextBuffer data = new TextBuffer();
            bool detached = false;
            // As in DecodeStream, a file path is replaced by the file's contents, and the buffer
            // is cleared so the next operation cannot reuse it.
            if (detachedSignatureData != null && detachedSignatureData.u() > 0) {
                if (currentOperation == 6 || currentOperation == 7) {
                    detached = true;
                    LogInfo("Detached signature specified, starting to verify detached signature");
                    if (PgpUtilities.pF(detachedSignatureData.i())) {
                        TextBuffer message = new TextBuffer();
                        message.u("Read deatched signature data from: \"");
                        message.H(detachedSignatureData.i(), detachedSignatureData.u());
                        message.H("\"");
                        LogInfo(message.i());
                        message.B();
                        PgpUtilities.B(detachedSignatureData.i(), message);
                        detachedSignatureData.Hn(message);
                    }
                    data.Hn(detachedSignatureData);
                    detachedSignatureData.B();
                }
            }
            // Empty input is refused here, before any decoding, unless AllowEmptyInput is set.
            if (!detached) {
                ReadAll(inputStream, data);
                if (!allowEmptyInput && data.u() <= 0) {
                    throw new ArchiveException(141, PgpUtilities.ju(141));
                }
            }
            // This is reached only when the data is empty and empty input is allowed, and then
            // nothing is written.
            if (data.u() <= 0) {
                return;
            }
            headers.Clear();
            if (PgpUtilities.pm(data.q()[0])) {
                PgpArmorReader reader = new PgpArmorReader();
                LogInfo("Message is ASCII armored, starting to decode ASCII armor");
                reader.m(data, false);
                // data now holds the decoded binary body, which is parsed into packets below.
                data.K(reader.C(), reader.D());
                for (int index = 0; index < reader.m(); index++) {
                    headers.Add(new HeaderField(reader.y(index), reader.B(index)));
                }
                // Clear-signed text is written to the output and checked by VerifyClearSignature,
                // and decoding stops there.
                if (reader.A() == 6) {
                    VerifyClearSignature(reader.W(), reader.C(), reader.D());
                    return;
                } else if (reader.A() == 5) {
                    // An armored block of type 5 is a detached signature when one was given.
                    // Without a detached signature it is only a warning, and its packets are still
                    // processed below.
                    if (detached) {
                        VerifyDetachedSignature(reader.C(), reader.D());
                        return;
                    } else {
                        LogInfo("Warning: Not a signed message.");
                    }
                }
                if (recursiveDecryptMode == 0) {
                    recursiveDecode = false;
                    for (int count = reader.m(), index = 0; index < count; index++) {
                        TextBuffer header = new TextBuffer();
                        header.u(reader.B(index));
                        if (header.Hb("PGP Command Line") >= 0) {
                            recursiveDecode = true;
                            LogVerbose("Found special Version header, will recursive decode the message.");
                            break;
                        }
                    }
                }
            } else if (detached) {
                // A detached signature without armor is checked here. Its packets are then also
                // parsed and passed to ProcessPackets below.
                VerifyDetachedSignature(data.q(), data.u());
            }
            ObjectList packets = new ObjectList();
            PacketUtilities.H(packets, data.q(), data.u());
            LogInfo("Starting to decode packets");
            LogPackets(packets);
            // The flags come from the operation code in the same way as the streaming path.
            ProcessPackets(packets, currentOperation == 8, currentOperation == 5 || currentOperation == 7, currentOperation == 6 || currentOperation == 7);
            LogInfo("Finished decoding packets");
        }
        /// <summary>
        /// Rewrites a packet list until only output remains. When a group of packets is decrypted,
        /// decompressed or verified, it is replaced in place, and the index steps back so the new
        /// packets are classified. Example: [1, 18] with decrypt. The first pass classifies, and
        /// the group ends at the null past the end; both packets are replaced by the decrypted ones
        /// at index 0, and classification restarts there.
        /// </summary>
        void ProcessPackets(ObjectList packets, bool recipientsOnly, bool decrypt, bool verify) {
            if (packets == null || packets.Count <= 0) {
                return;
            }
            int messageType = 0;
            int start = 0;
            TextBuffer message = new TextBuffer();
            // The index runs one step past the end, where packet is null, so a group still open at
            // the end of the list gets handled.
            for (int index = 0; index <= packets.Count; index++) {
                PgpObjectBase packet = index < packets.Count ? (PgpObjectBase) packets[index] : null;
                switch (messageType) {
                    case 0:
                        if (packet == null) {
                            return;
                        }
                        if (packet.P() == 1 || packet.P() == 3 || packet.P() == 9 || packet.P() == 18) {
                            messageType = 1;
                            LogInfo("Found encrypted packet");
                        } else if (packet.P() == 2 || packet.P() == 4) {
                            messageType = 2;
                            LogInfo("Found signed packet");
                        } else if (packet.P() == 8) {
                            messageType = 3;
                            LogInfo("Found compressed packet");
                        } else if (packet.P() == 11) {
                            messageType = 4;
                            LogInfo("Found literal packet");
                        } else if (packet.P() == 10) {
                            LogInfo("Skip marker packet");
                        } else {
                            throw new ArchiveException(123, "Unknown PGP message type");
                        }
                        if (messageType == 0) {
                            continue;
                        }
                        // start marks where the group begins. Stepping index back makes the next
                        // loop look at the same packet again, now under its new messageType.
                        start = index;
                        index--;
                        continue;
                    case 1:
                        if (packet != null && (packet.P() == 1 || packet.P() == 3 || packet.P() == 9 || packet.P() == 18)) {
                            continue;
                        }
                        // Without decrypting or listing recipients, the encrypted group stays in
                        // the list unchanged and classification goes on after it.
                        if ((recipientsOnly | decrypt)) {
                            ObjectList decrypted = new ObjectList();
                            LogInfo("Starting to decrypt message");
                            DecryptPackets(packets, start, index, recipientsOnly, decrypted);
                            // Removing at start once for each packet in the group brings index
                            // back to start, which is where the decrypted packets are inserted.
                            for (; index > start; index--) {
                                packets.RemoveAt(start);
                            }
                            for (int offset = 0; offset < decrypted.Count; offset++) {
                                packets.MT(decrypted[offset], index + offset);
                            }
                            LogInfo("Finished decrypting message");
                        }
                        // Stepping back after the insertion makes the first decrypted packet the
                        // next one classified.
                        messageType = 0;
                        index--;
                        continue;
                    case 2:
                        if (packet == null) {
                            continue;
                        }
                        LogInfo("Starting to verify message");
                        // Searches ahead for the signature that closes this one-pass packet, using
                        // depth to skip nested pairs and keeping the last literal seen. For [4, 4,
                        // 11, 2, 2] at index 0, depth goes 1, 2, 1, 0, so the packet at position 4
                        // closes the outer pair.
                        if (packet.P() == 4) {
                            if (verify) {
                                PgpLiteralDataPacket literal = null;
                                int depth = 0;
                                int position = index;
                                for (; position < packets.Count; position++) {
                                    PgpObjectBase candidate = (PgpObjectBase) packets[position];
                                    if (candidate.P() == 4) {
                                        depth++;
                                    } else if (candidate.P() == 11) {
                                        literal = (PgpLiteralDataPacket) candidate;
                                    } else if (candidate.P() == 2) {
                                        depth--;
                                        if (depth == 0) {
                                            break;
                                        }
                                    }
                                }
                                // A one-pass packet with no literal or no closing signature throws
                                // error 134.
                                if (literal == null || position >= packets.Count) {
                                    throw new ArchiveException(134, "Unsupported signature structure.");
                                }
                                VerifyLiteral((KeyPacket) packets[position], literal);
                                // The later position is removed first so that index still points
                                // at the one-pass packet. The list [4, 4, 11, 2, 2] becomes [4,
                                // 11, 2], and the inner pair is handled on a later pass.
                                packets.RemoveAt(position);
                                packets.RemoveAt(index);
                                messageType = 0;
                                index--;
                            }
                        } else if (packet.P() == 2) {
                            if (verify) {
                                // A signature that comes first is checked only when a literal
                                // directly follows it. Only the signature is removed, so the
                                // literal is then classified and written out as type 4.
                                if (index + 1 < packets.Count) {
                                    PgpObjectBase next = (PgpObjectBase) packets[index + 1];
                                    if (next.P() == 11) {
                                        PgpLiteralDataPacket signedLiteral = (PgpLiteralDataPacket) next;
                                        VerifyLiteral((KeyPacket) packet, signedLiteral);
                                        packets.RemoveAt(index);
                                        messageType = 0;
                                        index--;
                                    }
                                }
                            } else {
                                // Without verification, the signature is reported as error 119,
                                // and decoding goes on.
                                ReportError(119, "A signature was detected, but not verified.");
                            }
                        }
                        LogInfo("Finished verifying message");
                        continue;
                    case 3: {
                        if (packet == null || packet.P() != 8) {
                            continue;
                        }
                        // The compressed packet is replaced by its decompressed packets at the
                        // same index, and the index steps back so they are classified next.
                        ObjectList decompressed = new ObjectList();
                        TextBuffer data = new TextBuffer();
                        LogInfo("Starting to decompress message");
                        ((CompressedDataPacket) packet).DecompressInto(data);
                        PacketUtilities.H(decompressed, data.q(), data.u());
                        message.u("Decompressed packets: count = ");
                        message.v(decompressed.Count);
                        LogVerbose(message.i());
                        LogPackets(decompressed);
                        packets.RemoveAt(index);
                        for (int offset = 0; offset < decompressed.Count; offset++) {
                            packets.MT(decompressed[offset], index + offset);
                        }
                        messageType = 0;
                        index--;
                        LogInfo("Finished decompressing message");
                        continue;
                    }
                    case 4:
                        break;
                    default:
                        continue;
                }
                // A literal packet is written out, and its name is kept for the Filename setting.
                if (packet != null && packet.P() == 11) {
                    LogInfo("Starting to output message");
                    PgpLiteralDataPacket outputLiteral = (PgpLiteralDataPacket) packet;
                    // The literal body is parsed as packets and processed on its own. If that
                    // works, the raw body is not written. On any exception, the raw body is
                    // written below instead.
                    if (recursiveDecode) {
                        try {
                            LogInfo("trying to recursive decode.");
                            ObjectList nested = new ObjectList();
                            PacketUtilities.H(nested, outputLiteral.u(), outputLiteral.W());
                            LogInfo("Starting to decode packets");
                            LogPackets(packets);
                            ProcessPackets(nested, recipientsOnly, decrypt, verify);
                            continue;
                        } catch (System.Exception) {
                            LogInfo("Recursive decode finished.");
                        }
                    }
                    try {
                        outputStream.Yh(outputLiteral.u(), 0, outputLiteral.W());
                    } catch (System.IO.IOException ioError) {
                        throw new ArchiveException(ioError, 116, "Error writing data.");
                    }
                    fileName.u(outputLiteral.q());
                    LogInfo("Finished outputing message");
                }
            }
        }
        /// <summary>
        /// Finds the first position in hashIds whose id equals the signature's hash algorithm and
        /// checks the signature with PgpUtilities.X of the hash stored at that position. For ids
        /// [a, b] and a signature using b, hashes[1] is used. The loop runs one step past the end,
        /// and that last step throws error 119 when nothing matched.
        /// </summary>
        void VerifyWithHash(KeyPacket signature, TextBuffer hashIds, ObjectList hashes) {
            for (int index = 0; index <= hashIds.u(); index++) {
                if (index >= hashIds.u()) {
                    throw new ArchiveException(119, "Cannot find hash value.");
                }
                if (signature.i() == (hashIds.HT(index) & 0xFF)) {
                    PgpCipherState hash = PgpUtilities.X((PgpCipherState) hashes[index]);
                    VerifySignature(signature, hash);
                    return;
                }
            }
        }
        /// <summary>
        /// Starts a new hash of the signature's algorithm over the whole literal body, so the check
        /// does not depend on any running state.
        /// </summary>
        void VerifyLiteral(KeyPacket signature, PgpLiteralDataPacket literal) {
            PgpCipherState hash = PgpUtilities.C(signature.i());
            try {
                PgpUtilities.K(hash, literal.u(), literal.W());
            } catch (System.Security.Cryptography.CryptographicException cryptoError) {
                throw new ArchiveException(cryptoError);
            }
            VerifySignature(signature, hash);
        }
        /// <summary>
        /// Checks an in-memory clear-signed message. The text is converted by KU and written to the
        /// output. It is then converted by v into the body of a new literal packet with setting
        /// 116, and each signature in the block is checked against that literal.
        /// </summary>
        void VerifyClearSignature(string text, byte[] data, int length) {
            TextBuffer content = new TextBuffer();
            TextBuffer message = new TextBuffer();
            PgpUtilities.KU(content, text);
            try {
                outputStream.Yh(content.q(), 0, content.u());
            } catch (System.IO.IOException ioError) {
                throw new ArchiveException(ioError, 116, "Error writing data.");
            }
            ObjectList packets = new ObjectList();
            PacketUtilities.H(packets, data, length);
            message.u("Packets in clear signature: count = ");
            message.v(packets.Count);
            LogVerbose(message.i());
            LogPackets(packets);
            TextBuffer canonical = new TextBuffer();
            PgpLiteralDataPacket literal = new PgpLiteralDataPacket();
            // The output gets the content from KU, while the signatures are checked over the form
            // produced by PgpUtilities.v.
            PgpUtilities.v(content, canonical);
            literal.O(canonical.q(), canonical.u());
            literal.v(116);
            for (int index = 0; index < packets.Count; index++) {
                PgpObjectBase packet = (PgpObjectBase) packets[index];
                if (packet.P() == 2) {
                    KeyPacket signature = (KeyPacket) packet;
                    this.VerifyLiteral(signature, literal);
                }
            }
        }
        /// <summary>
        /// Reports every public-key recipient in the range [start, end); if only recipients are
        /// wanted, it returns after that. Otherwise it finds a session key (exact matches first,
        /// wildcards second), checks the cipher, decrypts each tag 9 or 18 packet in the range, and
        /// parses the plaintext into output.
        /// </summary>
        void DecryptPackets(ObjectList packets, int start, int end, bool recipientsOnly, ObjectList output) {
            TextBuffer keyId = new TextBuffer();
            int index = 0;
            for (index = start; index < end; index++) {
                PgpObjectBase packet = (PgpObjectBase) packets[index];
                if (packet.P() == 1) {
                    PgpEncryptedKeyPacket keyPacket = (PgpEncryptedKeyPacket) packet;
                    keyId.B();
                    PgpUtilities.KU(keyPacket.F(), 8, keyId);
                    OnRecipientInfo(keyId.i(), PgpUtilities.kF(keyPacket.L()));
                }
            }
            if (recipientsOnly) {
                return;
            }
            BufferState sessionKey = new BufferState();
            byte algorithm = 0;
            // Stops at the first packet that produces a session key. Passphrase packets are tried
            // only when PgpUtilities.jq rejects the passphrase.
            for (int keyIndex = start; sessionKey.y() <= 0 && keyIndex < end; keyIndex++) {
                PgpObjectBase candidate = (PgpObjectBase) packets[keyIndex];
                if (candidate.P() == 1) {
                    PgpEncryptedKeyPacket keyPacket = (PgpEncryptedKeyPacket) candidate;
                    keyId.B();
                    PgpUtilities.KU(keyPacket.F(), 8, keyId);
                    PgpKey key = null;
                    key = FindDecryptionKey(keyId.i(), false);
                    if (key != null) {
                        key.Hm(this);
                        key.C(keyPacket);
                        sessionKey.W(keyPacket.A(), keyPacket.i());
                        algorithm = keyPacket.u();
                    }
                } else if (candidate.P() == 3 && !PgpUtilities.jq(GetPassphrase())) {
                    SymmetricKeyEncryptedSessionKeyPacket passphrasePacket = (SymmetricKeyEncryptedSessionKeyPacket) candidate;
                    passphrasePacket.DeriveSessionKey(GetPassphrase(), sessionKey);
                    algorithm = passphrasePacket.GetAlgorithm();
                }
            }
            TextBuffer message = new TextBuffer();
            message.u("Symmetric algorithm is: ");
            message.H(PgpUtilities.kR(algorithm));
            LogInfo(message.i());
            for (int keyIndex = start; sessionKey.y() <= 0 && keyIndex < end; keyIndex++) {
                PgpObjectBase candidate = (PgpObjectBase) packets[keyIndex];
                if (candidate.P() == 1) {
                    PgpEncryptedKeyPacket keyPacket = (PgpEncryptedKeyPacket) candidate;
                    keyId.B();
                    PgpUtilities.KU(keyPacket.F(), 8, keyId);
                    PgpKey key = null;
                    key = FindDecryptionKey(keyId.i(), true);
                    if (key != null) {
                        key.Hm(this);
                        key.C(keyPacket);
                        sessionKey.W(keyPacket.A(), keyPacket.i());
                    }
                }
            }
            if (sessionKey.y() <= 0) {
                throw new ArchiveException(130, "The required decryption key was not specified.");
            }
            if (!PgpUtilities.KW(PgpUtilities.W(), algorithm)) {
                TextBuffer error = new TextBuffer();
                error.u("Unsupported symmetric algorithm: ");
                error.H(PgpUtilities.kR(algorithm));
                error.H(".");
                throw new ArchiveException(125, error.i());
            }
            LogVerbose("Decrypted packets:");
            TextBuffer plain = new TextBuffer();
            // Each encrypted packet in the group is decrypted with the same session key, and its
            // packets are appended to output in order. Packets of other tags add nothing.
            for (int packetIndex = start; packetIndex < end; packetIndex++) {
                PgpObjectBase packet = (PgpObjectBase) packets[packetIndex];
                plain.B();
                if (packet.P() == 9) {
                    if (requireIntegrityProtected) {
                        throw new ArchiveException(146, "Found data that is not encrypted with Symmetrically Encrypted Integrity Protected Data packet.");
                    }
                    ((SymmetricEncryptedDataPacket) packet).DecryptTo(sessionKey.e(), sessionKey.y(), algorithm, plain);
                } else if (packet.P() == 18) {
                    SymmetricEncryptedIntegrityPacket protectedPacket = (SymmetricEncryptedIntegrityPacket) packet;
                    protectedPacket.DecryptTo(sessionKey.e(), sessionKey.y(), algorithm, plain);
                    // Here integrity is checked right after each packet is decrypted and before
                    // its packets are used, unlike the streaming path.
                    protectedPacket.VerifyIntegrity();
                }
                if (plain.u() > 0) {
                    PacketUtilities.H(output, plain.q(), plain.u());
                }
            }
            // Set only after every packet in the group has been decrypted and checked.
            messageDecrypted = true;
            LogPackets(output);
        }
        /// <summary>
        /// Encodes the input in one pass by chaining sinks: armor on the outside, then encryption,
        /// then compression, then the literal packet. Each new layer is attached to the current
        /// sink and then becomes the sink. One-pass packets are written before the literal and the
        /// final signatures after it, using a single hash over the raw input bytes.
        /// </summary>
        void EncodeStream() {
            bool sign = currentOperation == 3 || currentOperation == 4;
            if (sign && clearSignature) {
                LogInfo("Clear signature selected, encryption and compression will be ignored");
                ClearSignStream();
                return;
            }
            // A detached signature cannot be streamed in this layout, so it goes to the in-memory
            // encoder.
            if (sign && detachedSignature) {
                EncodeInMemory();
                return;
            }
            PgpArmorReader armor = new PgpArmorReader();
            CopyHeaders(armor);
            armor.u(splitHeaders);
            // 99 is the same value decoding treats as input without armor, so the armor sink
            // writes binary when armor is off.
            armor.t(GetArmored() ? 0 : 99);
            armor.Iy(outputStream);
            bool compress = PgpUtilities.ks(GetCompressionMethod()) != 0;
            bool encrypt = currentOperation == 2 || currentOperation == 4;
            if (encrypt && PgpUtilities.km(GetSymmetricAlgorithm()) == 0) {
                encrypt = false;
            }
            // sink always points at the innermost layer built so far. Every later write goes there
            // and passes outward through each layer to outputStream.
            PgpPacketSink sink = armor;
            TextBuffer message = new TextBuffer();
            SymmetricEncryptedDataPacket dataPacket = new SymmetricEncryptedDataPacket();
            SymmetricEncryptedIntegrityPacket protectedPacket = new SymmetricEncryptedIntegrityPacket();
            CompressedDataPacket compressedPacket = new CompressedDataPacket();
            if (encrypt) {
                message.u("Starting to encrypt, encryption algorithm is ");
                message.H(GetSymmetricAlgorithmName());
                LogInfo(message.i());
                // The session-key packets are written to the outer sink before the encrypted
                // packet starts, so they come first in the output.
                if (useIntegrityProtection) {
                    protectedPacket.K(sink);
                    WriteSessionKeys(sink, protectedPacket);
                    sink = protectedPacket;
                } else {
                    dataPacket.K(sink);
                    WriteSessionKeys(sink, dataPacket);
                    sink = dataPacket;
                }
            }
            // Compression is switched off when ks gives 0 for the method name.
            if (compress) {
                message.u("Starting to compress, compression algorithm is ");
                message.H(GetCompressionMethod());
                LogInfo(message.i());
                compressedPacket.K(sink);
                compressedPacket.SetLevel(compressionLevel);
                compressedPacket.SetAlgorithm(PgpUtilities.ks(GetCompressionMethod()));
                LogPacket(compressedPacket);
                sink = compressedPacket;
            }
            ObjectList keys = signingKeys;
            PgpCipherState hash = null;
            // The hash must be in PgpUtilities.L(), or error 126 is thrown before anything is
            // signed. The same hash object keeps running through the literal data and is used for
            // the final signatures.
            if (sign) {
                message.u("Starting one pass signature, signing algorithm is ");
                message.H(GetEffectiveSignatureHash());
                LogInfo(message.i());
                byte hashAlgorithm = PgpUtilities.jR(GetEffectiveSignatureHash());
                if (!PgpUtilities.KW(PgpUtilities.L(), hashAlgorithm)) {
                    TextBuffer error = new TextBuffer();
                    error.u("Unsupported signing algorithm: ");
                    error.H(GetEffectiveSignatureHash());
                    error.H(".");
                    throw new ArchiveException(126, error.i());
                }
                TextBuffer encoded = new TextBuffer();
                ObjectList onePassPackets = new ObjectList();
                hash = PgpUtilities.C(hashAlgorithm);
                CreateSignaturePackets(hash, keys, onePassPackets, true, false);
                LogPackets(onePassPackets);
                PacketUtilities.J(onePassPackets, encoded);
                sink.wI(encoded.q(), encoded.u());
            }
            LogInfo("Starting to write PGPLiteralDataPacket");
            // The Filename setting names the literal. If it is not set, a name is taken from the
            // input path by KK and stored in fileName.
            PgpLiteralDataPacket literal = new PgpLiteralDataPacket();
            if (fileName.u() > 0) {
                literal.C(fileName.i());
            } else if (inputFile.u() > 0) {
                PgpUtilities.KK(inputFile.i(), fileName);
                literal.C(fileName.i());
            }
            literal.K(sink);
            LogPacket(literal);
            int read = 0;
            byte[] buffer = new byte[131072];
            bool hasData = false;
            // Yr returns below zero at the end. Each chunk is written to the literal sink and
            // added to the hash. OnBytesProcessed ignores the final negative count.
            do {
                try {
                    read = inputStream.Yr(buffer, 0, 131072);
                } catch (System.IO.IOException ioError) {
                    throw new ArchiveException(115, "An I/O exception has occurred: " + ArchiveException.H(ioError));
                }
                if (read > 0) {
                    if (!hasData) {
                        hasData = true;
                    }
                    literal.wI(buffer, read);
                    if (sign) {
                        try {
                            PgpUtilities.K(hash, buffer, read);
                        } catch (System.Security.Cryptography.CryptographicException cryptoError) {
                            throw new ArchiveException(cryptoError);
                        }
                    }
                }
                OnBytesProcessed(read);
            } while (read >= 0);
            if (!allowEmptyInput && !hasData) {
                throw new ArchiveException(141, PgpUtilities.ju(141));
            }
            // Ending the literal with false leaves the outer layers open, so the signatures still
            // go through compression and encryption.
            literal.Nd(false);
            LogInfo("Finished writing PGPLiteralDataPacket");
            if (sign) {
                message.u("Starting signing, signing algorithm is ");
                message.H(GetEffectiveSignatureHash());
                LogInfo(message.i());
                TextBuffer encoded = new TextBuffer();
                ObjectList signaturePackets = new ObjectList();
                CreateSignaturePackets(hash, keys, signaturePackets, false, true);
                LogPackets(signaturePackets);
                PacketUtilities.J(signaturePackets, encoded);
                sink.wI(encoded.q(), encoded.u());
                LogInfo("Finished signing");
            }
            // true closes the whole chain outward, ending the compressed and encrypted packets and
            // the armor.
            sink.Nd(true);
            if (compress) {
                LogInfo("Finished compressing data");
            }
            if (encrypt) {
                LogInfo("Finished encrypting data");
            }
        }
        /// <summary>
        /// Writes the session-key packets to sink and starts the encryptor with the same session
        /// key. A cipher id of 0 writes nothing and leaves the encryptor as it was. Ids that are
        /// not in PgpUtilities.W() throw error 125.
        /// </summary>
        void WriteSessionKeys(PgpPacketSink sink, BufferedPacketBase encryptor) {
            byte algorithm = PgpUtilities.km(GetSymmetricAlgorithmName());
            if (algorithm != 0) {
                if (!PgpUtilities.KW(PgpUtilities.W(), algorithm)) {
                    TextBuffer error = new TextBuffer();
                    error.u("Unsupported symmetric algorithm: ");
                    error.H(GetSymmetricAlgorithmName());
                    error.H(".");
                    throw new ArchiveException(125, error.i());
                }
                BufferState sessionKey = new BufferState();
                ObjectList keyPackets = new ObjectList();
                CreateSessionKeyPackets(keyPackets, sessionKey);
                LogPackets(keyPackets);
                TextBuffer encoded = new TextBuffer();
                PacketUtilities.J(keyPackets, encoded);
                sink.wI(encoded.q(), encoded.u());
                // The cast matches the encryptor EncodeStream built, because both read
                // useIntegrityProtection.
                if (useIntegrityProtection) {
                    ((SymmetricEncryptedIntegrityPacket) encryptor).InitEncrypt(sessionKey.e(), sessionKey.y(), algorithm);
                } else {
                    ((SymmetricEncryptedDataPacket) encryptor).PrepareEncrypt(sessionKey.e(), sessionKey.y(), algorithm);
                }
            }
        }
        /// <summary>
        /// Writes a clear-signed message in one pass. Raw text goes to armor of type 6 with a hash
        /// header, while the hash is fed the text after PgpUtilities.J and u. At the end, whatever
        /// pending holds is hashed, and the signatures are added. Encryption and compression are
        /// not used.
        /// </summary>
        void ClearSignStream() {
            byte hashAlgorithm = PgpUtilities.jR(GetEffectiveSignatureHash());
            if (!PgpUtilities.KW(PgpUtilities.L(), hashAlgorithm)) {
                TextBuffer error = new TextBuffer();
                error.u("Unsupported signing algorithm: ");
                error.H(GetEffectiveSignatureHash());
                error.H(".");
                throw new ArchiveException(126, error.i());
            }
            PgpArmorReader armor = new PgpArmorReader();
            CopyHeaders(armor);
            armor.t(6);
            armor.K(GetEffectiveSignatureHash());
            PgpCipherState hash = PgpUtilities.C(hashAlgorithm);
            armor.Iy(outputStream);
            LogInfo("Starting to write message");
            int read = 0;
            byte[] buffer = new byte[131072];
            bool hasData = false;
            TextBuffer canonical = new TextBuffer();
            TextBuffer lineBuffer = new TextBuffer();
            TextBuffer pending = new TextBuffer();
            do {
                try {
                    read = inputStream.Yr(buffer, 0, 131072);
                } catch (System.IO.IOException ioError) {
                    throw new ArchiveException(115, "An I/O exception has occurred: " + ArchiveException.H(ioError));
                }
                if (read > 0) {
                    if (!hasData) {
                        hasData = true;
                    }
                    // The armor gets the raw chunk. The hash gets the converted text, with pending
                    // carrying the rest of a line across chunk borders.
                    armor.v(buffer, read, true);
                    try {
                        canonical.B();
                        lineBuffer.B();
                        PgpUtilities.J(buffer, read, lineBuffer);
                        PgpUtilities.u(lineBuffer.q(), lineBuffer.u(), false, canonical, pending);
                        PgpUtilities.K(hash, canonical.q(), canonical.u());
                    } catch (System.Security.Cryptography.CryptographicException cryptoError) {
                        throw new ArchiveException(cryptoError);
                    }
                } else {
                    // At the end of input, whatever pending still holds goes through J and v and
                    // is hashed, so the last line is covered too.
                    TextBuffer rest = new TextBuffer();
                    lineBuffer.B();
                    PgpUtilities.J(pending.q(), pending.u(), lineBuffer);
                    PgpUtilities.v(lineBuffer, rest);
                    if (rest.u() > 0) {
                        try {
                            PgpUtilities.K(hash, rest.q(), rest.u());
                        } catch (System.Security.Cryptography.CryptographicException cryptoError) {
                            throw new ArchiveException(cryptoError);
                        }
                    }
                }
                OnBytesProcessed(read);
            } while (read >= 0);
            if (!allowEmptyInput && !hasData) {
                throw new ArchiveException(141, PgpUtilities.ju(141));
            }
            LogInfo("Finished writing message");
            TextBuffer message = new TextBuffer();
            message.u("Starting signing, signing algorithm is ");
            message.H(GetEffectiveSignatureHash());
            LogInfo(message.i());
            ObjectList keys = signingKeys;
            ObjectList signaturePackets = new ObjectList();
            // final is true, so this yields only signature packets, which the armor writes after
            // the text.
            CreateSignaturePackets(hash, keys, signaturePackets, false, true);
            LogInfo("Finished signing");
            TextBuffer encoded = new TextBuffer();
            PacketUtilities.J(signaturePackets, encoded);
            armor.wI(encoded.q(), encoded.u());
            armor.Nd(true);
        }
        /// <summary>
        /// Builds one-pass packets or final signature packets for every signing key that passes
        /// key.q(), depending on which flag is set. Neither flag set returns with nothing; both set
        /// throws error 508. No qualifying key throws error 120.
        /// </summary>
        void CreateSignaturePackets(PgpCipherState hash, ObjectList keys, ObjectList output, bool onePass, bool final) {
            if (!onePass && !final) {
                return;
            }
            if (onePass & final) {
                throw new ArchiveException(508, "Unexpected error condition.");
            }
            byte hashAlgorithm = PgpUtilities.jR(GetEffectiveSignatureHash());
            int signerCount = 0;
            for (int index = 0; index < keys.Count; index++) {
                PgpKey key = (PgpKey) keys[index];
                if (key.q()) {
                    signerCount++;
                    // Every one-pass packet already in output gets W(true) before the next one is
                    // added, so only the newest one is created without it.
                    if (onePass) {
                        PgpOnePassSignaturePacket onePassPacket;
                        for (int existing = 0; existing < output.Count; existing++) {
                            PgpObjectBase packet = (PgpObjectBase) output[existing];
                            if (packet.P() == 4) {
                                ((PgpOnePassSignaturePacket) packet).W(true);
                            }
                        }
                        onePassPacket = new PgpOnePassSignaturePacket();
                        key.O(hashAlgorithm, onePassPacket, keySelectionMethod);
                        output.Add(onePassPacket);
                    }
                    // Each key gets PgpUtilities.X(hash) rather than hash itself, so every
                    // signature starts from the same running hash.
                    if (final) {
                        KeyPacket signature = new KeyPacket();
                        PgpCipherState hashCopy = PgpUtilities.X(hash);
                        key.Hm(this);
                        key.v(hashCopy, hashAlgorithm, signature, keySelectionMethod, forceV3Signature);
                        output.Add(signature);
                    }
                }
            }
            if (signerCount == 0) {
                throw new ArchiveException(120, "A signing key was not specified.");
            }
        }
        /// <summary>
        /// Builds the whole message in memory. The literal is signed, compressed and encrypted, in
        /// that order, by replacing the packet list at each step. The list is then written out,
        /// wrapped in armor if that is on. A detached signature replaces all of this with signature
        /// packets only, and the input is not copied to the output.
        /// </summary>
        void EncodeInMemory() {
            bool sign = currentOperation == 3 || currentOperation == 4;
            if (sign && clearSignature) {
                LogInfo("Clear signature selected, encryption and compression will be ignored");
                ClearSignInMemory();
                return;
            }
            ObjectList packets = new ObjectList();
            TextBuffer encoded;
            // Checked without checking sign, so code 2 with DetachedSignature set also produces a
            // detached signature.
            if (detachedSignature) {
                LogInfo("Detached signature selected, encryption and compression will be ignored");
                CreateDetachedSignature(packets);
            } else {
                bool compress = PgpUtilities.ks(GetCompressionMethod()) != 0;
                bool encrypt = currentOperation == 2 || currentOperation == 4;
                if (encrypt && PgpUtilities.km(GetSymmetricAlgorithm()) == 0) {
                    encrypt = false;
                }
                PgpLiteralDataPacket literal = new PgpLiteralDataPacket();
                TextBuffer data = new TextBuffer();
                LogInfo("Starting to build PGPLiteralDataPacket");
                ReadAll(inputStream, data);
                if (!allowEmptyInput && data.u() <= 0) {
                    throw new ArchiveException(141, PgpUtilities.ju(141));
                }
                if (fileName.u() > 0) {
                    literal.C(fileName.i());
                } else if (inputFile.u() > 0) {
                    PgpUtilities.KK(inputFile.i(), fileName);
                    literal.C(fileName.i());
                }
                literal.O(data.q(), data.u());
                LogPacket(literal);
                LogInfo("Finished building PGPLiteralDataPacket");
                TextBuffer message = new TextBuffer();
                // SignLiteral replaces the list with nested one-pass, literal and signature
                // packets, so compression below covers the signatures too.
                if (sign) {
                    message.u("Starting signing, signing algorithm is ");
                    message.H(GetEffectiveSignatureHash());
                    LogInfo(message.i());
                    packets.Clear();
                    SignLiteral(literal, packets);
                    LogPackets(packets);
                    LogInfo("Finished signing");
                } else {
                    packets.Add(literal);
                }
                // The packets are written into plain, compressed into one packet, and that packet
                // replaces the whole list.
                if (compress) {
                    message.u("Starting to compress, compression algorithm is ");
                    message.H(GetCompressionMethod());
                    LogInfo(message.i());
                    CompressedDataPacket compressedPacket = new CompressedDataPacket();
                    TextBuffer plain = new TextBuffer();
                    compressedPacket.SetLevel(compressionLevel);
                    compressedPacket.SetAlgorithm(PgpUtilities.ks(GetCompressionMethod()));
                    PacketUtilities.J(packets, plain);
                    compressedPacket.Compress(plain.q(), plain.u());
                    packets.Clear();
                    packets.Add(compressedPacket);
                    LogPackets(packets);
                    LogInfo("Finished compressing data");
                }
                // EncryptPackets replaces the list with session-key packets and one encrypted
                // packet. A cipher id of 0 leaves the list unchanged.
                if (encrypt) {
                    message.u("Starting to encrypt, encryption algorithm is ");
                    message.H(GetSymmetricAlgorithmName());
                    LogInfo(message.i());
                    EncryptPackets(packets);
                    LogPackets(packets);
                    LogInfo("Finished encrypting data");
                }
            }
            LogInfo("Starting to write output");
            LogPackets(packets);
            encoded = new TextBuffer();
            PacketUtilities.J(packets, encoded);
            packets.Clear();
            // Armor type 5 is used for a detached signature and type 0 otherwise. These match the
            // types decoding checks.
            if (GetArmored()) {
                PgpArmorReader armor = new PgpArmorReader();
                CopyHeaders(armor);
                armor.u(splitHeaders);
                armor.t(detachedSignature ? 5 : 0);
                armor.P(encoded.q(), encoded.u());
                encoded.B();
                armor.F(encoded);
            }
            try {
                outputStream.Yh(encoded.q(), 0, encoded.u());
            } catch (System.IO.IOException ioError) {
                TextBuffer error = new TextBuffer();
                error.u("An I/O exception has occurred: ");
                error.H(ArchiveException.H((ioError)));
                throw new ArchiveException(116, error.i());
            }
            LogInfo("Finished writing output");
        }
        /// <summary>
        /// Copies the saved headers into armor, skipping any name the armor already has. Each new
        /// header goes at the end, after the count is raised by one.
        /// </summary>
        void CopyHeaders(PgpArmorReader armor) {
            for (int index = 0; index < headers.Count; index++) {
                string name = null;
                string value = null;
                HeaderField header = (HeaderField) headers[index];
                name = header.G();
                value = header.s();
                if (armor.A(name) < 0) {
                    int count = armor.m();
                    armor.e(count + 1);
                    armor.v(count, name);
                    armor.C(count, value);
                }
            }
        }
        /// <summary>
        /// Builds one signature packet per qualifying signing key over the entire input. hashes and
        /// activeFlags get one slot for every key, null and 0 for keys that do not qualify, so
        /// index n in all three lists refers to the same key.
        /// </summary>
        void CreateDetachedSignature(ObjectList output) {
            byte hashAlgorithm = PgpUtilities.jR(GetEffectiveSignatureHash());
            if (!PgpUtilities.KW(PgpUtilities.L(), hashAlgorithm)) {
                TextBuffer error = new TextBuffer();
                error.u("Unsupported signing algorithm: ");
                error.H(GetEffectiveSignatureHash());
                error.H(".");
                throw new ArchiveException(126, error.i());
            }
            ObjectList keys = signingKeys;
            int signerCount = 0;
            ObjectList hashes = new ObjectList();
            TextBuffer activeFlags = new TextBuffer();
            // No qualifying key throws error 120 before the input is read.
            for (int index = 0; index < keys.Count; index++) {
                if (((PgpKey) keys[index]).q()) {
                    PgpCipherState hash = PgpUtilities.C(hashAlgorithm);
                    activeFlags.F(1);
                    hashes.Add(hash);
                    signerCount++;
                } else {
                    hashes.Add(null);
                    activeFlags.F(0);
                }
            }
            if (signerCount == 0) {
                throw new ArchiveException(120, "A signing key was not specified.");
            }
            try {
                byte[] buffer = new byte[131072];
                bool hasData = false;
                int read = 0;
                while ((read = inputStream.pN(buffer)) > 0) {
                    if (!hasData) {
                        hasData = true;
                    }
                    for (int index = 0; index < hashes.Count; index++) {
                        if (activeFlags.HT(index) != 0 && hashes[index] != null) {
                            PgpUtilities.R((PgpCipherState) hashes[index], buffer, 0, read);
                        }
                    }
                    OnBytesProcessed(read);
                }
                if (!allowEmptyInput && !hasData) {
                    throw new ArchiveException(141, PgpUtilities.ju(141));
                }
            } catch (System.IO.IOException ioError) {
                throw new ArchiveException(115, "An I/O exception has occurred: " + ArchiveException.H(ioError));
            } catch (System.Security.Cryptography.CryptographicException cryptoError) {
                throw new ArchiveException(cryptoError);
            }
            // Keys are walked again in the same order. Each qualifying key is signed with the hash
            // at its own index.
            for (int index = 0; index < keys.Count; index++) {
                PgpKey key = (PgpKey) keys[index];
                if (key.q()) {
                    KeyPacket signature = new KeyPacket();
                    key.Hm(this);
                    key.v((PgpCipherState) hashes[index], hashAlgorithm, signature, keySelectionMethod, forceV3Signature);
                    output.Add(signature);
                }
            }
        }
        /// <summary>
        /// Reads the whole input and signs it as clear text. The signed form is the input after
        /// PgpUtilities.J and v, placed in a literal with setting 116. The armor of type 6 carries
        /// the text escaped by PgpUtilities.n and a block holding only the signature packets.
        /// </summary>
        void ClearSignInMemory() {
            TextBuffer data = new TextBuffer();
            TextBuffer canonical = new TextBuffer();
            TextBuffer lineBuffer = new TextBuffer();
            PgpLiteralDataPacket literal = new PgpLiteralDataPacket();
            ReadAll(inputStream, data);
            // The same conversion as ClearSignStream, so both clear-sign paths hash the same form
            // of the text.
            PgpUtilities.J(data.q(), data.u(), lineBuffer);
            PgpUtilities.v(lineBuffer, canonical);
            if (!allowEmptyInput && canonical.u() <= 0) {
                throw new ArchiveException(141, PgpUtilities.ju(141));
            }
            literal.O(canonical.q(), canonical.u());
            literal.v(116);
            ObjectList signatures = new ObjectList();
            ObjectList packets = new ObjectList();
            SignLiteral(literal, packets);
            // SignLiteral returns one-pass, literal and signature packets, and only the signatures
            // go into the armor block.
            for (int index = 0; index < packets.Count; index++) {
                PgpObjectBase packet = (PgpObjectBase) packets[index];
                if (packet.P() == 2) {
                    signatures.Add(packet);
                }
            }
            PgpArmorReader armor = new PgpArmorReader();
            TextBuffer escaped = new TextBuffer();
            TextBuffer output = new TextBuffer();
            CopyHeaders(armor);
            armor.t(6);
            PgpUtilities.n(escaped, data.q(), 0, data.u());
            armor.H(escaped.i());
            armor.K(GetEffectiveSignatureHash());
            lineBuffer.B();
            PacketUtilities.J(signatures, lineBuffer);
            armor.P(lineBuffer.q(), lineBuffer.u());
            armor.F(output);
            try {
                outputStream.Yh(output.q(), 0, output.u());
            } catch (System.IO.IOException ioError) {
                TextBuffer error = new TextBuffer();
                error.u("An I/O exception has occurred: ");
                error.H(ArchiveException.H((ioError)));
                throw new ArchiveException(ioError, 116, error.i());
            }
        }
        /// <summary>
        /// Puts the literal in output, then, for each qualifying key, inserts a one-pass packet
        /// right before the literal and the signature right after it. Each signature hashes the
        /// whole literal body afresh. For keys A and B the result is [OP_A, OP_B, L, S_B, S_A], so
        /// each pair nests around the literal.
        /// </summary>
        void SignLiteral(PgpLiteralDataPacket literal, ObjectList output) {
            byte hashAlgorithm = PgpUtilities.jR(GetEffectiveSignatureHash());
            if (!PgpUtilities.KW(PgpUtilities.L(), hashAlgorithm)) {
                TextBuffer error = new TextBuffer();
                error.u("Unsupported signing algorithm: ");
                error.H(GetEffectiveSignatureHash());
                error.H(".");
                throw new ArchiveException(126, error.i());
            }
            ObjectList keys = signingKeys;
            int signerCount = 0;
            // The literal goes in first. The insertion loop finds it by its tag and puts each
            // key's packets next to it.
            output.Add(literal);
            for (int index = 0; index < keys.Count; index++) {
                PgpKey key = (PgpKey) keys[index];
                if (key.q()) {
                    PgpOnePassSignaturePacket onePass = new PgpOnePassSignaturePacket();
                    key.O(hashAlgorithm, onePass, keySelectionMethod);
                    PgpCipherState hash = PgpUtilities.C(hashAlgorithm);
                    try {
                        PgpUtilities.K(hash, literal.u(), literal.W());
                    } catch (System.Security.Cryptography.CryptographicException cryptoError) {
                        throw new ArchiveException(cryptoError);
                    }
                    KeyPacket signature = new KeyPacket();
                    key.Hm(this);
                    key.v(hash, hashAlgorithm, signature, keySelectionMethod, forceV3Signature);
                    signerCount++;
                    // Earlier one-pass packets get W(true) as the loop passes them. The signature
                    // is inserted before the one-pass packet so that position + 1 still points
                    // just past the literal.
                    for (int position = 0; position < output.Count; position++) {
                        PgpObjectBase packet = (PgpObjectBase) output[position];
                        if (packet.P() == 4) {
                            ((PgpOnePassSignaturePacket) packet).W(true);
                        } else if (packet.P() == 11) {
                            output.MT(signature, position + 1);
                            output.MT(onePass, position);
                            break;
                        }
                    }
                }
            }
            if (signerCount == 0) {
                throw new ArchiveException(120, "A signing key was not specified.");
            }
        }
        /// <summary>
        /// Writes the packet list into plain and replaces the list with session-key packets
        /// followed by one packet holding plain encrypted. The packet type depends on
        /// useIntegrityProtection.
        /// </summary>
        void EncryptPackets(ObjectList packets) {
            byte algorithm = PgpUtilities.km(GetSymmetricAlgorithmName());
            // A cipher id of 0 skips encryption and leaves the packets as they were.
            if (algorithm != 0) {
                if (!PgpUtilities.KW(PgpUtilities.W(), algorithm)) {
                    TextBuffer error = new TextBuffer();
                    error.u("Unsupported symmetric algorithm: ");
                    error.H(GetSymmetricAlgorithmName());
                    error.H(".");
                    throw new ArchiveException(125, error.i());
                }
                TextBuffer plain = new TextBuffer();
                PacketUtilities.J(packets, plain);
                packets.Clear();
                BufferState sessionKey = new BufferState();
                CreateSessionKeyPackets(packets, sessionKey);
                if (useIntegrityProtection) {
                    SymmetricEncryptedIntegrityPacket protectedPacket = new SymmetricEncryptedIntegrityPacket();
                    protectedPacket.EncryptSegment(sessionKey.e(), sessionKey.y(), algorithm, plain.q(), plain.u());
                    packets.Add(protectedPacket);
                } else {
                    SymmetricEncryptedDataPacket dataPacket = new SymmetricEncryptedDataPacket();
                    dataPacket.EncryptSegment(sessionKey.e(), sessionKey.y(), algorithm, plain.q(), plain.u());
                    packets.Add(dataPacket);
                }
            }
        }
        /// <summary>
        /// Adds the packets that carry the session key and fills sessionKey. With a passphrase
        /// there is a single passphrase packet that derives the key, and recipient keys are not
        /// used. Otherwise every qualifying recipient gets its own packet holding the same session
        /// key.
        /// </summary>
        void CreateSessionKeyPackets(ObjectList packets, BufferState sessionKey) {
            byte algorithm = PgpUtilities.km(GetSymmetricAlgorithmName());
            // A passphrase that passes the jq check wins over the encryption keys, even when keys
            // are listed.
            if (!PgpUtilities.jq(GetPassphrase())) {
                SymmetricKeyEncryptedSessionKeyPacket passphrasePacket = new SymmetricKeyEncryptedSessionKeyPacket();
                passphrasePacket.SetAlgorithm(algorithm);
                passphrasePacket.DeriveSessionKey(GetPassphrase(), sessionKey);
                packets.Add(passphrasePacket);
            } else {
                // jW gives the size in bits, so dividing by 8 gives bytes. For example, 256 gives
                // 32.
                int keyLength = PgpUtilities.jW(algorithm) / 8;
                sessionKey.i();
                PgpUtilities.m(sessionKey, keyLength);
                ObjectList keys = encryptionKeys;
                int recipientCount = 0;
                for (int index = 0; index < keys.Count; index++) {
                    PgpKey key = (PgpKey) keys[index];
                    if (key.G() || key.q()) {
                        recipientCount++;
                        PgpEncryptedKeyPacket keyPacket = new PgpEncryptedKeyPacket();
                        keyPacket.W(algorithm);
                        keyPacket.u(sessionKey.e(), sessionKey.y());
                        key.W(keyPacket, keySelectionMethod);
                        packets.Add(keyPacket);
                    }
                }
                if (recipientCount == 0) {
                    throw new ArchiveException(123, "An encryption key was not specified.");
                }
            }
        }
        /// <summary>
        /// Searches recipientKeys for a key that matches keyId and has a non-null vv(). If none
        /// does, it tries every entry whose key.L() passes HQ("*") and uses what key.W(keyId)
        /// returns for it. Null means no key was found.
        /// </summary>
        PgpKey FindVerificationKey(string keyId) {
            ObjectList keys = recipientKeys;
            for (int index = 0; index < keys.Count; index++) {
                PgpKey key = (PgpKey) keys[index];
                if (key.Hb(keyId) && key.vv() != null) {
                    return key;
                }
            }
            // The wildcard search runs only after no exact match was found, so an exact key is
            // always used first.
            TextBuffer pattern = new TextBuffer();
            for (int index = 0; index < keys.Count; index++) {
                PgpKey key = (PgpKey) keys[index];
                pattern.u(key.L());
                if (pattern.HQ("*")) {
                    key = key.W(keyId);
                    if (key != null && key.vv() != null) {
                        return key;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Searches signingKeys for a key that passes q() and matches keyId. Wildcard entries are
        /// tried only when allowWildcard is true; both decrypt paths pass true only on their second
        /// pass.
        /// </summary>
        PgpKey FindDecryptionKey(string keyId, bool allowWildcard) {
            ObjectList keys = signingKeys;
            for (int index = 0; index < keys.Count; index++) {
                PgpKey key = (PgpKey) keys[index];
                if (key.q() && key.Hb(keyId)) {
                    return key;
                }
            }
            if (!allowWildcard) {
                return null;
            }
            TextBuffer pattern = new TextBuffer();
            for (int index = 0; index < keys.Count; index++) {
                PgpKey key = (PgpKey) keys[index];
                pattern.u(key.L());
                if (pattern.HQ("*")) {
                    key = key.W(keyId);
                    if (key != null && key.q()) {
                        return key;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// An empty field reports "pubring.kbx".
        /// </summary>
        string GetPublicKeyringFile() {
            if (publicKeyringFile.u() == 0) {
                return "pubring.kbx";
            }
            return publicKeyringFile.i();
        }
        void SetPublicKeyringFile(string value) {
            // A value that v compares equal to "pubring.gpg" clears the field instead of storing
            // it, so the getter reports "pubring.kbx" afterwards.
            if (v("pubring.gpg", value) == 0) {
                publicKeyringFile.B();
            } else {
                publicKeyringFile.u(value);
            }
        }
        /// <summary>
        /// Log levels: 1 sends info messages, 2 adds verbose ones and packet lists, 3 adds debug
        /// messages and full packet text. A level of 0 sends nothing.
        /// </summary>
        void LogInfo(string message) {
            if (logLevel >= 1) {
                NotifyMessage(message);
            }
        }
        void LogVerbose(string message) {
            if (logLevel >= 2) {
                NotifyMessage(message);
            }
        }
        void LogDebug(string message) {
            if (logLevel >= 3) {
                NotifyMessage(message);
            }
        }
        /// <summary>
        /// At level 3, PgpObjectBase.q gets true and lists the packets in full detail.
        /// </summary>
        void LogPackets(ObjectList packets) {
            if (logLevel >= 2) {
                TextBuffer message = new TextBuffer();
                PgpObjectBase.q(message, packets, (logLevel >= 3));
                NotifyMessage(message.i());
            }
        }
        /// <summary>
        /// Level 3 logs the full packet text with ToString; level 2 logs the shorter WW() form.
        /// </summary>
        void LogPacket(PgpObjectBase packet) {
            if (logLevel >= 2) {
                NotifyMessage(logLevel >= 3 ? packet.ToString() : packet.WW());
            }
        }
        /// <summary>
        /// Adds bytes to processedBytes and returns the percent done, or -1 when the total is
        /// unknown. With a total of 1000 and 250 processed it returns 25. With 1200 processed, 120
        /// is capped to 100.
        /// </summary>
        int UpdateProgress(long bytes) {
            processedBytes += bytes;
            int percent = -1;
            if (totalBytes > 0) {
                percent = (int)(processedBytes * 100 / totalBytes);
                if (percent > 100) {
                    percent = 100;
                }
            }
            return percent;
        }
        /// <summary>
        /// Each bit is tested on its own: 1 is compression, 2 is cipher, 4 is signature hash. For
        /// example, 5 turns on compression and hash but not cipher.
        /// </summary>
        void ApplyOptionFlags(int flags) {
            autoSelectCompression = (flags & 1) == 1;
            autoSelectEncryption = (flags & 2) == 2;
            autoSelectSignatureHash = (flags & 4) == 4;
        }
        /// <summary>
        /// Codes 5 and 7 require a decrypted message when RequireEncryption is set. Codes 6 and 7
        /// require a verified signature when RequireSignature is set.
        /// </summary>
        void CheckRequirements(int operation) {
            if (operation == 5 || operation == 7) {
                if (requireEncryption && !messageDecrypted) {
                    throw new ArchiveException(143, "The message is not encrypted.");
                }
            }
            if (operation == 6 || operation == 7) {
                // signatureVerified is set only by a result of 0 in OnSignatureResult.
                if (requireSignature && !signatureVerified) {
                    throw new ArchiveException(142, "The message is not signed.");
                }
            }
        }
        /// <summary>
        /// Passphrase requests from the base class go through the same logging and listener call as
        /// RequestPassphrase.
        /// </summary>
        public override void WriteUserIdPacket(string user, string keyId, string[] result) {
            RequestPassphrase(user, keyId, result);
        }
        /// <summary>
        /// Takes the next input chunk for the progress input stream. After the listener has set the
        /// done flag, the method returns without touching data.
        /// </summary>
        public void OnReadProgress(TextBuffer data) {
            if (progressInputDone) {
                return;
            }
            if (!readFromProgressEvent) {
                throw new ArchiveException(508, "ReadFromProgressEvent is false, should not happen");
            }
            // The flag is passed in a one-element array so that the listener can set it, and its
            // value is copied back afterwards.
            bool[] done = new bool[] { progressInputDone };
            int percent = UpdateProgress(0);
            NotifyProgress(processedBytes, percent, 1, done);
            progressInputDone = done[0];
            // Whatever inputMessage holds after the callback becomes the chunk. inputMessage is
            // then cleared so the same bytes are not handed out twice.
            data.Hn(inputMessage);
            inputMessage.B();
        }
        /// <summary>
        /// Collects output for progress events. data is added to outputMessage, and the collected
        /// bytes go with the next event that FireProgress raises.
        /// </summary>
        public void OnWriteProgress(TextBuffer data) {
            if (!writeToProgressEvent) {
                throw new ArchiveException(508, "WriteToProgressEvent is false, should not happen");
            }
            outputMessage.u(data.q(), data.u());
            // The last flag is true when data is empty, which forces FireProgress to raise the
            // event even below the threshold.
            bool[] last = new bool[] { data.u() <= 0 };
            int percent = UpdateProgress(0);
            // outputMessage.i() is called only when the event was raised. Otherwise the data stays
            // in the buffer for the next event.
            if (FireProgress(outputMessage.y(), processedBytes, percent, 2, last)) {
                outputMessage.i();
            }
        }
        /// <summary>
        /// Appends the whole stream to output. A read of 0 or less ends the loop, and an
        /// IOException becomes error 115.
        /// </summary>
        static void ReadAll(ContentStream stream, TextBuffer output) {
            int read = 0;
            byte[] buffer = new byte[131072];
            try {
                while ((read = stream.pN(buffer)) > 0) {
                    output.L(buffer, read);
                }
            } catch (System.IO.IOException ioError) {
                throw new ArchiveException(115, "An I/O exception has occurred: " + ArchiveException.H(ioError));
            }
        }
        /// <summary>
        /// Logs the request with the key id as given, then passes the listener the id after
        /// PgpUtilities.m has changed it. The listener can return its answer through result.
        /// </summary>
        public void RequestPassphrase(string user, string keyId, string[] result) {
            TextBuffer formattedId = new TextBuffer();
            TextBuffer message = new TextBuffer();
            message.u("Trying passphrase for key(");
            message.H(user);
            message.H(", id=");
            message.H(keyId);
            message.H(")");
            LogVerbose(message.i());
            formattedId.u(keyId);
            PgpUtilities.m(formattedId);
            NotifyPassphrase(user, formattedId.i(), result);
        }
        /// <summary>
        /// OnRecipientInfo, OnSignatureInfo and OnSignatureResult all follow this pattern: log with
        /// the raw id, then notify with the id changed by PgpUtilities.m.
        /// </summary>
        public void OnRecipientInfo(string keyId, string keyAlgorithm) {
            TextBuffer formattedId = new TextBuffer();
            TextBuffer message = new TextBuffer();
            message.u("Found recipient info. Key id is \"");
            message.H(keyId);
            message.H("\", public key algorithm is \"");
            message.H(keyAlgorithm);
            message.H("\"");
            LogVerbose(message.i());
            formattedId.u(keyId);
            PgpUtilities.m(formattedId);
            NotifyRecipient(formattedId.i(), keyAlgorithm);
        }
        public void OnSignatureInfo(string keyId, string hashAlgorithm, string keyAlgorithm) {
            TextBuffer formattedId = new TextBuffer();
            TextBuffer message = new TextBuffer();
            message.u("Found signature info. Key id is \"");
            message.H(keyId);
            message.H("\", signing algorithm is \"");
            message.H(hashAlgorithm);
            message.H("\", public key algorithm is \"");
            message.H(keyAlgorithm);
            message.H("\"");
            LogVerbose(message.i());
            formattedId.u(keyId);
            PgpUtilities.m(formattedId);
            NotifySignature(formattedId.i(), hashAlgorithm, keyAlgorithm);
        }
        public void OnSignatureResult(string keyId, int result) {
            TextBuffer formattedId = new TextBuffer();
            TextBuffer message = new TextBuffer();
            message.u("The signature of key(id=");
            message.H(keyId);
            message.H(") ");
            // Only result 0 marks the message as signed. A result of 3 adds no text to the log
            // message, but it still goes to the listener.
            switch (result) {
                case 0:
                    message.H("verification succeeded");
                    signatureVerified = true;
                    break;
                case 1:
                    message.H("verification failed");
                    break;
                case 2:
                    message.H("required key could not be found");
                    break;
            }
            LogVerbose(message.i());
            formattedId.u(keyId);
            PgpUtilities.m(formattedId);
            NotifySignatureResult(formattedId.i(), result);
        }
        /// <summary>
        /// Logs at info level and also calls OnError, so the listener hears of an error even when
        /// logging is off.
        /// </summary>
        public void ReportError(int code, string description) {
            TextBuffer message = new TextBuffer();
            message.u("Error[");
            message.v(code);
            message.H("]: ");
            message.H(description);
            LogInfo(message.i());
            this.OnError(code, description);
        }
        /// <summary>
        /// Adds bytes to a running total and raises the event once the total reaches the threshold,
        /// once percent reaches 100, or when flags[0] is set. The total then starts again at 0.
        /// With a threshold of 300000 and chunks of 131072, the third chunk raises it, at 393216.
        /// </summary>
        bool FireProgress(long bytes, long position, int percent, int kind, bool[] flags) {
            pendingProgressBytes += bytes;
            // With the default threshold of 0, every call raises the event.
            if (pendingProgressBytes >= progressThreshold || percent >= 100 || flags[0]) {
                NotifyProgress(position, percent, kind, flags);
                pendingProgressBytes = 0;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Counts processed bytes and reports progress. Counts of 0 or less, such as the
        /// end-of-input -1 from the read loops, are ignored.
        /// </summary>
        public void OnBytesProcessed(long bytes) {
            if (bytes <= 0) {
                return;
            }
            bool[] flags = new bool[1];
            int percent = UpdateProgress(bytes);
            FireProgress(bytes, processedBytes, percent, 0, flags);
            // The flag is cleared before the throw, so the next operation starts without it.
            if (interrupted) {
                interrupted = false;
                throw new ArchiveException(301, "Interrupted");
            }
        }
        /// <summary>
        /// Errors only reach the listener when the owner implements IPgpEventListener.
        /// </summary>
        public override void OnError(int code, string description) {
            if (listener != null) {
                listener.ReportError(code, description);
            }
        }
        /// <summary>
        /// Each Notify method passes its arguments to the listener method this class pairs it with,
        /// and does nothing when there is no listener.
        /// </summary>
        public void NotifyPassphrase(string user, string keyId, string[] result) {
            if (listener != null) {
                listener.LogWithArgs(user, keyId, result);
            }
        }
        public void NotifyRecipient(string keyId, string keyAlgorithm) {
            if (listener != null) {
                listener.LogWarning(keyId, keyAlgorithm);
            }
        }
        public void NotifySignature(string keyId, string hashAlgorithm, string keyAlgorithm) {
            if (listener != null) {
                listener.LogError(keyId, hashAlgorithm, keyAlgorithm);
            }
        }
        public void NotifySignatureResult(string keyId, int result) {
            if (listener != null) {
                listener.LogElement(keyId, result);
            }
        }
        public void NotifyMessage(string message) {
            if (listener != null) {
                listener.LogEntry(message);
            }
        }
        public void NotifyProgress(long position, int percent, int kind, bool[] flags) {
            if (listener != null) {
                listener.LogRepeats(position, percent, kind, flags);
            }
        }
    }
}
