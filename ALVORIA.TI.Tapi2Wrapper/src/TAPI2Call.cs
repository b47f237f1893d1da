/*
 * Represents one TAPI 2 call and caches the details the telephony API reports for it. A caller
 * builds it from the owning wrapper and a call handle, then runs GetCallInfo. GetCallInfo calls
 * lineGetCallInfo, growing an unmanaged buffer until the whole variable-length result fits, and
 * copies the result into a managed byte array. The fixed fields then go into properties, and each
 * offset/size pair is cut out of that array, either as text decoded with the parent line's string
 * format or as raw bytes. The parent line is found by matching the line handle reported by the
 * query against the wrapper's Lines, so lineHandle must be set before GetLine is used.
 */
using System;
using System.Text;
using System.Security.Permissions;
using System.Diagnostics;
using System.Runtime.InteropServices;

using ALVORIA.TI.Tapi2Wrapper.CAPI;
using ALVORIA.TI.Tapi2Wrapper.Enums;
using ALVORIA.TI.Tapi2Wrapper.Structs;
using ALVORIA.TI.Tapi2Wrapper.Info;

namespace ALVORIA.TI.Tapi2Wrapper
{
	/// <summary>
	/// Instances are mutable snapshots. Every property has a public setter, and a successful
	/// GetCallInfo overwrites the values from the telephony query. Between queries the properties
	/// hold whatever was last written, so they can lag behind the live call.
	/// </summary>
	public class TAPI2Call
	{
		#region Member variables

		/// <summary>
		/// Owning wrapper, used for the Lines list that GetLine searches and for TapiHandle.
		/// </summary>
		private TAPI2Wrapper tapi2Wrapper;
		/// <summary>
		/// Handle queried by the parameterless GetCallInfo. The CallHandle setter only fills it
		/// while it is still IntPtr.Zero.
		/// </summary>
		private IntPtr callHandle;
		/// <summary>
		/// Starts as IntPtr.Zero and is replaced with hLine after each successful call-info query.
		/// GetLine compares it against each line's handle.
		/// </summary>
		private IntPtr lineHandle;
		private UInt32 lineDeviceID;
		private UInt32 addressID;
		private UInt32 callID;
		private UInt32 relatedCallID;
		private UInt32 numOfOwners;
		private UInt32 numOfMonitors;
		private UInt32 trunk;
		/// <summary>
		/// The enum fields below are plain casts of the matching numeric fields of
		/// TAPI2LineCallInfo. No range check is made, so unknown values pass through unchanged.
		/// </summary>
		private TAPI2Enums.LineCallParamFlags callParamFlags;
		private TAPI2Enums.LineCallState callStates;
		private TAPI2Structs.LineDialParams dialParams;
		private TAPI2Enums.LineCallOrigin origin;
		private TAPI2Enums.LineCallReason reason;
		/// <summary>
		/// Only written when the reason is call completion; see the CompletionID property.
		/// </summary>
		private TAPI2Enums.LineCallReason completionID;		
		private TAPI2Enums.LineCallPartyID callerIDFlags;
		private TAPI2Enums.LineCallPartyID calledIDFlags;
		private TAPI2Enums.LineCallPartyID connectedIDFlags;
		private TAPI2Enums.LineCallPartyID redirectionIDFlags;
		private TAPI2Enums.LineCallPartyID redirectingIDFlags;
		/// <summary>
		/// The string fields are decoded from the call-info buffer with the parent line's decoder.
		/// They stay null until a successful query fills them.
		/// </summary>
		private string callerID;
		private string callerIDName;
		private string calledID;
		private string calledIDName;
		private string connectedID;
		private string connectedIDName;
		private string redirectionID;
		private string redirectionIDName;
		private string redirectingID;
		private string redirectingIDName;
		private string appName;
		private string displayableAddress;
		private string calledParty;
		private string comment;
		/// <summary>
		/// Raw byte slices of the variable part of the call info, copied by CAPIUtilities.SubArray
		/// without any decoding.
		/// </summary>
		private byte[] display;
		private byte[] userUserInfo;
		private byte[] devSpecific;

		#endregion

		#region Constructor
		/// <summary>
		/// Initializes a new instance of the TAPI2Call class.
		/// </summary>
		/// <param name="inTapi">Reference to the TAPIWrapper object.</param>
		/// <param name="inCallHandle">The handle of the TAPI call.</param>
		public TAPI2Call(TAPI2Wrapper inTapi, IntPtr inCallHandle)
		{
			this.tapi2Wrapper = inTapi;
			this.callHandle = inCallHandle;
			// The line handle is not known at construction. It only arrives as hLine in a
			// successful call-info query.
			this.lineHandle = IntPtr.Zero;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets and sets the call handle.
		/// </summary>
		public IntPtr CallHandle
		{
			get { return this.callHandle; }
			// Once the handle is nonzero, later values are dropped without notice, so the handle
			// cannot be swapped through this property. Pass IntPtr.Zero to the constructor if the
			// handle will be supplied later.
			set
			{
				// the call handle may already have been set by the tapi callbackproc
				if (this.callHandle == IntPtr.Zero)
					this.callHandle = value;
			}
		}

		private IntPtr TapiHandle
		{
			// Reads through to the wrapper on every access rather than caching the value here.
			get { return this.tapi2Wrapper.TapiHandle; }
		}

		/// <summary>
		/// Get the line handle the call belongs to.
		/// </summary>
		public IntPtr LineHandle
		{
			// Read-only for callers. Only the call-info paths in this class change it.
			get { return this.lineHandle; }
		}

		/// <summary>
		/// Get and set the line device ID the call belongs to.
		/// </summary>
		public UInt32 LineDeviceID
		{
			get { return this.lineDeviceID; }
			set { this.lineDeviceID = value; }
		}

		/// <summary>
		/// Get and set the address ID the call belongs to.
		/// </summary>
		public UInt32 AddressID
		{
			get { return this.addressID; }
			set { this.addressID = value; }
		}

		/// <summary>
		/// Get and set the call ID of the call.
		/// </summary>
		public UInt32 CallID
		{
			get { return this.callID; }
			set { this.callID = value; }
		}

		/// <summary>
		/// Gets the related call ID (parent/child relationship).
		/// </summary>
		public UInt32 RelatedCallID
		{
			get { return this.relatedCallID; }
			set { this.relatedCallID = value; }
		}

		/// <summary>
		/// Gets the call param flags.
		/// </summary>
		public TAPI2Enums.LineCallParamFlags CallParamFlags
		{
			get { return this.callParamFlags; }
			set { this.callParamFlags = value; }
		}

		/// <summary>
		/// Get the call states.
		/// </summary>
		public TAPI2Enums.LineCallState CallStates
		{
			get { return this.callStates; }
			set { this.callStates = value; }
		}

		/// <summary>
		/// Get the dial parameters.
		/// </summary>
		public TAPI2Structs.LineDialParams DialParams
		{
			get { return this.dialParams; }
			set { this.dialParams = value; }
		}

		/// <summary>
		/// Get the call origin.
		/// </summary>
		public TAPI2Enums.LineCallOrigin Origin
		{
			get { return this.origin; }
			set { this.origin = value; }
		}

		/// <summary>
		/// Get the call reason.
		/// </summary>
		public TAPI2Enums.LineCallReason Reason
		{
			get { return this.reason; }
			set { this.reason = value; }
		}
		/// <summary>
		/// Gets the call completion ID.
		/// </summary>
		public TAPI2Enums.LineCallReason CompletionID
		{
			// Only assigned when Reason is LINECALLREASON_CALLCOMPLETION. For any other reason it
			// keeps the earlier value, which starts as the enum's zero value.
			get { return this.completionID; }
			set { this.completionID = value; }
		}

		/// <summary>
		/// Get the number of owners of the call.
		/// </summary>
		public UInt32 NumOfOwners
		{
			get { return this.numOfOwners; }
			set { this.numOfOwners = value; }
		}

		/// <summary>
		/// Get the number of monitors registered to monitor the call.
		/// </summary>
		public UInt32 NumOfMonitors
		{
			get { return this.numOfMonitors; }
			set { this.numOfMonitors = value; }
		}

		/// <summary>
		/// Get the trunk.
		/// </summary>
		public UInt32 Trunk
		{
			get { return this.trunk; }
			set { this.trunk = value; }
		}

		/// <summary>
		/// Get the caller ID flags.
		/// </summary>
		public TAPI2Enums.LineCallPartyID CallerIDFlags
		{
			get { return this.callerIDFlags; }
			set { this.callerIDFlags = value; }
		}

		/// <summary>
		/// Get the caller ID.
		/// </summary>
		public string CallerID
		{
			get { return this.callerID; }
			set { this.callerID = value; }
		}

		/// <summary>
		/// Get the caller ID name.
		/// </summary>
		public string CallerIDName
		{
			get { return this.callerIDName; }
			set { this.callerIDName = value; }
		}

		/// <summary>
		/// Get the called ID flags.
		/// </summary>
		public TAPI2Enums.LineCallPartyID CalledIDFlags
		{
			get { return this.calledIDFlags; }
			set { this.calledIDFlags = value; }
		}

		/// <summary>
		/// Get the called ID.
		/// </summary>
		public string CalledID
		{
			get { return this.calledID; }
			set { this.calledID = value; }
		}

		/// <summary>
		/// Get the called ID name.
		/// </summary>
		public string CalledIDName
		{
			get { return this.calledIDName; }
			set { this.calledIDName = value; }
		}

		/// <summary>
		/// Get the connected ID flags.
		/// </summary>
		public TAPI2Enums.LineCallPartyID ConnectedIDFlags
		{
			get { return this.connectedIDFlags; }
			set { this.connectedIDFlags = value; }
		}

		/// <summary>
		/// Get the connected ID.
		/// </summary>
		public string ConnectedID
		{
			get { return this.connectedID; }
			set { this.connectedID = value; }
		}

		/// <summary>
		/// Get the connected ID name.
		/// </summary>
		public string ConnectedIDName
		{
			get { return this.connectedIDName; }
			set { this.connectedIDName = value; }
		}

		/// <summary>
		/// Get the redirection ID flags.
		/// </summary>
		public TAPI2Enums.LineCallPartyID RedirectionIDFlags
		{
			get { return this.redirectionIDFlags; }
			set { this.redirectionIDFlags = value; }
		}

		/// <summary>
		/// Get the redirection ID.
		/// </summary>
		public string RedirectionID
		{
			get { return this.redirectionID; }
			set { this.redirectionID = value; }
		}

		/// <summary>
		/// Get the redirection ID name.
		/// </summary>
		public string RedirectionIDName
		{
			get { return this.redirectionIDName; }
			set { this.redirectionIDName = value; }
		}

		/// <summary>
		/// Get the redirecting ID flags.
		/// </summary>
		public TAPI2Enums.LineCallPartyID RedirectingIDFlags
		{
			get { return this.redirectingIDFlags; }
			set { this.redirectingIDFlags = value; }
		}
		/// <summary>
		/// Get the redirecting ID.
		/// </summary>
		public string RedirectingID
		{
			get { return this.redirectingID; }
			set { this.redirectingID = value; }
		}

		/// <summary>
		/// Get the redirecting ID name.
		/// </summary>
		public string RedirectingIDName
		{
			get { return this.redirectingIDName; }
			set { this.redirectingIDName = value; }
		}

		/// <summary>
		/// Get the application name.
		/// </summary>
		public string AppName
		{
			get { return this.appName; }
			set { this.appName = value; }
		}

		/// <summary>
		/// Get the displayable address.
		/// </summary>
		public string DisplayableAddress
		{
			get { return this.displayableAddress; }
			set { this.displayableAddress = value; }
		}

		/// <summary>
		/// Get the called party.
		/// </summary>
		public string CalledParty
		{
			get { return this.calledParty; }
			set { this.calledParty = value; }
		}

		/// <summary>
		/// Get the comment.
		/// </summary>
		public string Comment
		{
			get { return this.comment; }
			set { this.comment = value; }
		}

		/// <summary>
		/// Get the display.
		/// </summary>
		public byte[] Display
		{
			get { return this.display; }
			set { this.display = value; }
		}

		/// <summary>
		/// Get the user user info.
		/// </summary>
		public byte[] UserUserInfo
		{
			get { return this.userUserInfo; }
			set { this.userUserInfo = value; }
		}

		/// <summary>
		/// Get the device specific data.
		/// </summary>
		public byte[] DevSpecific
		{
			get { return this.devSpecific; }
			set { this.devSpecific = value; }
		}

		#endregion

		#region Methods

		/// <summary>
		/// Collect information on a TAPI call.
		/// </summary>
		[SecurityPermission(SecurityAction.Demand)]
		public TAPI2Enums.LineErrReturn GetCallInfo()
		{
			// This one instance serves twice: as the outgoing header carrying dwTotalSize, and as
			// the target that PtrToStructure refills after each call.
			TAPI2LineCallInfo callInfo = new TAPI2LineCallInfo();
			int extendByte = 1;
			TAPI2Enums.LineErrReturn lineCallInfoErr = TAPI2Enums.LineErrReturn.LINEERR_STRUCTURETOOSMALL;
			// The first request offers the fixed structure plus 2048 bytes of room for the
			// variable-length strings and byte blocks.
			int size = Marshal.SizeOf(callInfo) + 2048;
			int reallocSize = size;
			int currentSize = size;
			// Starts true so the loop always runs at least once.
			bool bufferTooSmall = true;
			IntPtr allocatedMemory;
			byte[] buffer = null;

			while (bufferTooSmall)
			{
				// On the first pass currentSize equals reallocSize, so extendByte is 1 and
				// dwTotalSize is exactly size. For example, with a 300-byte structure the first
				// request offers 300 + 2048 = 2348 bytes.
				if ((currentSize - reallocSize) > 0)
				{
					// On a retry, currentSize holds the last dwNeededSize, so the next total
					// becomes dwNeededSize + 511. For example, with size 2348 and dwNeededSize
					// 3000, extendByte is 3000 - 2348 + 512 = 1164 and dwTotalSize is 1164 + 2348
					// - 1 = 3511.
					extendByte = (currentSize - size) + 512;
				}
				else
					extendByte = 1;

				// Only dwTotalSize is set before marshalling. lineGetCallInfo reads it to learn
				// how many bytes the buffer offers.
				callInfo.dwTotalSize = (UInt32)(extendByte + size - 1);

				// Each pass gets a fresh unmanaged block and frees it at the end of the same pass,
				// so no block outlives its iteration.
				allocatedMemory = Marshal.AllocHGlobal((int)callInfo.dwTotalSize);
				Marshal.StructureToPtr(callInfo, allocatedMemory, true);
				lineCallInfoErr = TAPI2Wrapper.lineGetCallInfo(callHandle, allocatedMemory);

				// The fixed part is read back even when the call failed, because dwTotalSize and
				// dwNeededSize from it decide whether and how far to grow.
				Marshal.PtrToStructure(allocatedMemory, callInfo);
				reallocSize = (int)callInfo.dwTotalSize;
				currentSize = (int)callInfo.dwNeededSize;
				// Retry when the call succeeded but reports needing more bytes than were supplied,
				// or when it returned LINEERR_STRUCTURETOOSMALL. Any other result ends the loop
				// after this pass.
				bufferTooSmall = ( (lineCallInfoErr == TAPI2Enums.LineErrReturn.LINEERR_OK) && (currentSize > reallocSize) ) || (lineCallInfoErr == TAPI2Enums.LineErrReturn.LINEERR_STRUCTURETOOSMALL);

				if (!bufferTooSmall)
				{
					// The copy spans dwTotalSize bytes, meaning the structure plus its variable
					// part. The offsets in callInfo count from the start of the structure, so they
					// index this array directly.
					buffer = new byte[reallocSize];
					Marshal.Copy(allocatedMemory, buffer, 0, reallocSize);
				}
				Marshal.FreeHGlobal(allocatedMemory);
			}
			// Properties are only touched on LINEERR_OK. On any other code the earlier values
			// remain and the code is returned unchanged. A failure inside FillCallInfo is only
			// logged and does not change the returned code.
			if (lineCallInfoErr == TAPI2Enums.LineErrReturn.LINEERR_OK)
			{
				if (!FillCallInfo(callInfo, buffer))
					Debug.WriteLine("Error filling Call Info!");
			}
			return lineCallInfoErr;
		}

		/// <summary>
		/// Collect information on a TAPI call.
		/// </summary>
		/// <param name="callHandle">Handle of the call to get info for.</param>
		[SecurityPermission(SecurityAction.Demand)]
		public TAPI2Enums.LineErrReturn GetCallInfo(IntPtr callHandle)
		{
			// Same sizing loop as the parameterless overload, but it queries the handle passed in.
			// The parameter shadows the field and is never stored in it. The property copy is done
			// inline here rather than through FillCallInfo.
			TAPI2LineCallInfo callInfo = new TAPI2LineCallInfo();
			int extendByte = 1;
			TAPI2Enums.LineErrReturn lineCallInfoErr = TAPI2Enums.LineErrReturn.LINEERR_STRUCTURETOOSMALL;
			int size = Marshal.SizeOf(callInfo) + 2048;
			int reallocSize = size;
			int currentSize = size;
			bool bufferTooSmall = true;
			IntPtr allocatedMemory;
			byte[] buffer = null;

			while (bufferTooSmall)
			{
				if ((currentSize - reallocSize) > 0)
				{
					extendByte = (currentSize - size) + 512;
				}
				else
					extendByte = 1;

				callInfo.dwTotalSize = (UInt32)(extendByte + size - 1);

				allocatedMemory = Marshal.AllocHGlobal((int)callInfo.dwTotalSize);
				Marshal.StructureToPtr(callInfo, allocatedMemory, true);
				// Uses the parameter, not this.callHandle.
				lineCallInfoErr = TAPI2Wrapper.lineGetCallInfo(callHandle, allocatedMemory);

				Marshal.PtrToStructure(allocatedMemory, callInfo);
				reallocSize = (int)callInfo.dwTotalSize;
				currentSize = (int)callInfo.dwNeededSize;
				bufferTooSmall = ( (lineCallInfoErr == TAPI2Enums.LineErrReturn.LINEERR_OK) && (currentSize > reallocSize) ) || (lineCallInfoErr == TAPI2Enums.LineErrReturn.LINEERR_STRUCTURETOOSMALL);

				if (!bufferTooSmall)
				{
					buffer = new byte[reallocSize];
					Marshal.Copy(allocatedMemory, buffer, 0, reallocSize);
				}
				Marshal.FreeHGlobal(allocatedMemory);
			}
			if (lineCallInfoErr == TAPI2Enums.LineErrReturn.LINEERR_OK)
			{
				// Must be set before GetLine, because GetLine finds the parent line by this field.
				this.lineHandle = callInfo.hLine;
				TAPI2Line theTapiLine = GetLine();
				if (theTapiLine == null)
				{
					Debug.WriteLine("Connection to line lost");
					// A missing parent line aborts here with LINEERR_INVALLINEHANDLE, even though
					// the query itself succeeded. Every cached field except lineHandle is left
					// untouched.
					return TAPI2Enums.LineErrReturn.LINEERR_INVALLINEHANDLE;
				}
				Decoder decoder = null;
				TAPI2Enums.StringFormat format = theTapiLine.StringFormat;
				// The decoder follows the parent line's StringFormat, so every string below is
				// read in the encoding that line reports.
				decoder = TAPI2Wrapper.GetDecoder(format);
				LineDeviceID = callInfo.dwLineDeviceID;
				AddressID = callInfo.dwAddressID;
				CallID = callInfo.dwCallID;
				RelatedCallID = callInfo.dwRelatedCallID;
				CallParamFlags = (TAPI2Enums.LineCallParamFlags)callInfo.dwCallParamFlags;
				CallStates = (TAPI2Enums.LineCallState)callInfo.dwCallStates;
				DialParams = callInfo.DialParams;
				Origin = (TAPI2Enums.LineCallOrigin)callInfo.dwOrigin;
				Reason = (TAPI2Enums.LineCallReason)callInfo.dwReason;
				// The completion ID is only meaningful for call-completion calls, so other reasons
				// leave CompletionID as it was.
				if (Reason == TAPI2Enums.LineCallReason.LINECALLREASON_CALLCOMPLETION)
				{
					CompletionID = (TAPI2Enums.LineCallReason)callInfo.dwCompletionID;
				}
				NumOfOwners = callInfo.dwNumOwners;
				NumOfMonitors = callInfo.dwNumMonitors;
				Trunk = callInfo.dwTrunk;
				CallerIDFlags = (TAPI2Enums.LineCallPartyID)callInfo.dwCallerIDFlags;
				// Each string is cut from the copied buffer using its offset and size fields. The
				// results depend on how CAPIUtilities.StringFromByteArray treats a zero size.
				CallerID = CAPIUtilities.StringFromByteArray(buffer, (int)callInfo.dwCallerIDOffset, (int)callInfo.dwCallerIDSize, decoder);
				CallerIDName = CAPIUtilities.StringFromByteArray(buffer, (int)callInfo.dwCallerIDNameOffset, (int)callInfo.dwCallerIDNameSize, decoder);
				CalledIDFlags = (TAPI2Enums.LineCallPartyID)callInfo.dwCalledIDFlags;
				CalledID = CAPIUtilities.StringFromByteArray(buffer, (int)callInfo.dwCalledIDOffset, (int)callInfo.dwCalledIDSize, decoder);
				CalledIDName = CAPIUtilities.StringFromByteArray(buffer, (int)callInfo.dwCalledIDNameOffset, (int)callInfo.dwCalledIDNameSize, decoder);
				ConnectedIDFlags = (TAPI2Enums.LineCallPartyID)callInfo.dwConnectedIDFlags;
				ConnectedID = CAPIUtilities.StringFromByteArray(buffer, (int)callInfo.dwConnectedIDOffset, (int)callInfo.dwConnectedIDSize, decoder);
				ConnectedIDName = CAPIUtilities.StringFromByteArray(buffer, (int)callInfo.dwConnectedIDNameOffset, (int)callInfo.dwConnectedIDNameSize, decoder);
				RedirectionIDFlags = (TAPI2Enums.LineCallPartyID)callInfo.dwRedirectionIDFlags;
				RedirectionID = CAPIUtilities.StringFromByteArray(buffer, (int)callInfo.dwRedirectionIDOffset, (int)callInfo.dwRedirectionIDSize, decoder);
				RedirectionIDName = CAPIUtilities.StringFromByteArray(buffer, (int)callInfo.dwRedirectionIDNameOffset, (int)callInfo.dwRedirectionIDNameSize, decoder);
				RedirectingIDFlags = (TAPI2Enums.LineCallPartyID)callInfo.dwRedirectingIDFlags;
				RedirectingID = CAPIUtilities.StringFromByteArray(buffer, (int)callInfo.dwRedirectingIDOffset, (int)callInfo.dwRedirectingIDSize, decoder);
				RedirectingIDName = CAPIUtilities.StringFromByteArray(buffer, (int)callInfo.dwRedirectingIDNameOffset, (int)callInfo.dwRedirectingIDNameSize, decoder);
				AppName = CAPIUtilities.StringFromByteArray(buffer, (int)callInfo.dwAppNameOffset, (int)callInfo.dwAppNameSize, decoder);
				DisplayableAddress = CAPIUtilities.StringFromByteArray(buffer, (int)callInfo.dwDisplayableAddressOffset, (int)callInfo.dwDisplayableAddressSize, decoder);
				CalledParty = CAPIUtilities.StringFromByteArray(buffer, (int)callInfo.dwCalledPartyOffset, (int)callInfo.dwCalledPartySize, decoder);
				Comment = CAPIUtilities.StringFromByteArray(buffer, (int)callInfo.dwCommentOffset, (int)callInfo.dwCommentSize, decoder);
				// The byte blocks are sliced the same way but kept undecoded.
				Display = CAPIUtilities.SubArray(buffer, (int)callInfo.dwDisplayOffset, (int)callInfo.dwDisplaySize);
				UserUserInfo = CAPIUtilities.SubArray(buffer, (int)callInfo.dwUserUserInfoOffset, (int)callInfo.dwUserUserInfoSize);
				DevSpecific = CAPIUtilities.SubArray(buffer, (int)callInfo.dwDevSpecificOffset, (int)callInfo.dwDevSpecificSize);
			}
			return lineCallInfoErr;
		}

		/// <summary>
		/// Linear search of the wrapper's Lines for the first entry whose LineHandle equals this
		/// call's lineHandle. Returns null when none matches. While lineHandle is still
		/// IntPtr.Zero, a line whose LineHandle is also IntPtr.Zero counts as a match.
		/// </summary>
		public TAPI2Line GetLine()
		{
			// we can do this because the callback proc sets the line handle first, before the call handle
			// get our parent line			
			TAPI2Line[] lines = tapi2Wrapper.Lines;
			for (int i = 0; i < lines.Length; i++)
			{
				TAPI2Line theTapiLine = lines[i];

				// lines will not have any handle if not open
				if (theTapiLine.LineHandle == this.lineHandle)
				{
					// The first match wins, so the order of Lines decides the result if two lines
					// share a handle value.
					return theTapiLine;
				}
			}
			return null;
		}

		/// <summary>
		/// Builds a multi-line text dump of the cached values, one label per line, each ended with
		/// Environment.NewLine. It does not query TAPI, so it shows the state from the last fill.
		/// Display and UserUserInfo are not included.
		/// </summary>
		public string GetCallInfoString()
		{

			// 600 is only the starting capacity; the builder grows as text is appended.
			StringBuilder sb = new StringBuilder(600);
			sb.Append("Device ID: " + LineDeviceID + Environment.NewLine);
			sb.Append("Address ID: " + AddressID + Environment.NewLine);
			sb.Append("CALL ID: " + CallID + Environment.NewLine);
			sb.Append("Trunk: " + Trunk + Environment.NewLine);
			// A null string concatenates as empty, so unfilled values print as a bare label.
			sb.Append("Caller ID: " + CallerID + Environment.NewLine);
			sb.Append("Caller ID Name: " + CallerIDName + Environment.NewLine);
			sb.Append("Called ID: " + CalledID + Environment.NewLine);
			sb.Append("Called ID Name: " + CalledIDName + Environment.NewLine);
			sb.Append("Called ID: " + CalledID + Environment.NewLine);
			sb.Append("Called ID Name: " + CalledIDName + Environment.NewLine);
			sb.Append("Connected ID: " + ConnectedID + Environment.NewLine);
			sb.Append("Connected ID Name: " + ConnectedIDName + Environment.NewLine);
			sb.Append("Redirection ID: " + RedirectionID + Environment.NewLine);
			sb.Append("Redirection ID Name: " + RedirectionIDName + Environment.NewLine);
			sb.Append("Redirecting ID: " + RedirectingID + Environment.NewLine);
			sb.Append("Redirecting ID Name: " + RedirectingIDName + Environment.NewLine);
			sb.Append("App Name: " + AppName + Environment.NewLine);
			sb.Append("Called Party: " + CalledParty + Environment.NewLine);
			sb.Append("Displayable Address: " + DisplayableAddress + Environment.NewLine);
			sb.Append("Comment: " + Comment + Environment.NewLine);
			// Needed because DevSpecific stays null until a successful query fills it. Only its
			// length is printed, not its bytes.
			if (DevSpecific != null)
				sb.Append("Length of Dev Specific: " + DevSpecific.Length + Environment.NewLine);
			return sb.ToString();
		}

		/// <summary>
		/// Copies a successful query's fixed fields and variable-part slices into the properties;
		/// it is used by the parameterless GetCallInfo. Any exception during the copy is caught,
		/// its message written to the debug output, and false returned. Fields assigned before the
		/// exception keep their new values.
		/// </summary>
		private bool FillCallInfo(TAPI2LineCallInfo callInfo, byte[] buffer)
		{
			try
			{
				// Set first because GetLine matches on this field.
				this.lineHandle = callInfo.hLine;
				TAPI2Line theTapiLine = GetLine();
				if (theTapiLine == null)
				{
					// Only logged here. Unlike the other overload, the method does not return at
					// this point.
					Debug.WriteLine("Connection to line lost");
				}
				Decoder decoder = null;
				TAPI2Enums.StringFormat format = theTapiLine.StringFormat;
				// Strings are decoded with the encoding that matches the parent line's
				// StringFormat.
				decoder = TAPI2Wrapper.GetDecoder(format);
				LineDeviceID = callInfo.dwLineDeviceID;
				AddressID = callInfo.dwAddressID;
				CallID = callInfo.dwCallID;
				RelatedCallID = callInfo.dwRelatedCallID;
				CallParamFlags = (TAPI2Enums.LineCallParamFlags)callInfo.dwCallParamFlags;
				CallStates = (TAPI2Enums.LineCallState)callInfo.dwCallStates;
				DialParams = callInfo.DialParams;
				Origin = (TAPI2Enums.LineCallOrigin)callInfo.dwOrigin;
				Reason = (TAPI2Enums.LineCallReason)callInfo.dwReason;
				// The completion ID is only copied for call-completion calls; otherwise the
				// earlier value stays.
				if (Reason == TAPI2Enums.LineCallReason.LINECALLREASON_CALLCOMPLETION)
				{
					CompletionID = (TAPI2Enums.LineCallReason)callInfo.dwCompletionID;
				}
				NumOfOwners = callInfo.dwNumOwners;
				NumOfMonitors = callInfo.dwNumMonitors;
				Trunk = callInfo.dwTrunk;
				CallerIDFlags = (TAPI2Enums.LineCallPartyID)callInfo.dwCallerIDFlags;
				// Offsets and sizes index the buffer copied in GetCallInfo, which starts at the
				// structure's first byte.
				CallerID = CAPIUtilities.StringFromByteArray(buffer, (int)callInfo.dwCallerIDOffset, (int)callInfo.dwCallerIDSize, decoder);
				CallerIDName = CAPIUtilities.StringFromByteArray(buffer, (int)callInfo.dwCallerIDNameOffset, (int)callInfo.dwCallerIDNameSize, decoder);
				CalledIDFlags = (TAPI2Enums.LineCallPartyID)callInfo.dwCalledIDFlags;
				CalledID = CAPIUtilities.StringFromByteArray(buffer, (int)callInfo.dwCalledIDOffset, (int)callInfo.dwCalledIDSize, decoder);
				CalledIDName = CAPIUtilities.StringFromByteArray(buffer, (int)callInfo.dwCalledIDNameOffset, (int)callInfo.dwCalledIDNameSize, decoder);
				ConnectedIDFlags = (TAPI2Enums.LineCallPartyID)callInfo.dwConnectedIDFlags;
				ConnectedID = CAPIUtilities.StringFromByteArray(buffer, (int)callInfo.dwConnectedIDOffset, (int)callInfo.dwConnectedIDSize, decoder);
				ConnectedIDName = CAPIUtilities.StringFromByteArray(buffer, (int)callInfo.dwConnectedIDNameOffset, (int)callInfo.dwConnectedIDNameSize, decoder);
				RedirectionIDFlags = (TAPI2Enums.LineCallPartyID)callInfo.dwRedirectionIDFlags;
				RedirectionID = CAPIUtilities.StringFromByteArray(buffer, (int)callInfo.dwRedirectionIDOffset, (int)callInfo.dwRedirectionIDSize, decoder);
				RedirectionIDName = CAPIUtilities.StringFromByteArray(buffer, (int)callInfo.dwRedirectionIDNameOffset, (int)callInfo.dwRedirectionIDNameSize, decoder);
				RedirectingIDFlags = (TAPI2Enums.LineCallPartyID)callInfo.dwRedirectingIDFlags;
				RedirectingID = CAPIUtilities.StringFromByteArray(buffer, (int)callInfo.dwRedirectingIDOffset, (int)callInfo.dwRedirectingIDSize, decoder);
				RedirectingIDName = CAPIUtilities.StringFromByteArray(buffer, (int)callInfo.dwRedirectingIDNameOffset, (int)callInfo.dwRedirectingIDNameSize, decoder);
				AppName = CAPIUtilities.StringFromByteArray(buffer, (int)callInfo.dwAppNameOffset, (int)callInfo.dwAppNameSize, decoder);
				DisplayableAddress = CAPIUtilities.StringFromByteArray(buffer, (int)callInfo.dwDisplayableAddressOffset, (int)callInfo.dwDisplayableAddressSize, decoder);
				CalledParty = CAPIUtilities.StringFromByteArray(buffer, (int)callInfo.dwCalledPartyOffset, (int)callInfo.dwCalledPartySize, decoder);
				Comment = CAPIUtilities.StringFromByteArray(buffer, (int)callInfo.dwCommentOffset, (int)callInfo.dwCommentSize, decoder);
				// Raw blocks are copied as bytes with no decoding.
				Display = CAPIUtilities.SubArray(buffer, (int)callInfo.dwDisplayOffset, (int)callInfo.dwDisplaySize);
				UserUserInfo = CAPIUtilities.SubArray(buffer, (int)callInfo.dwUserUserInfoOffset, (int)callInfo.dwUserUserInfoSize);
				DevSpecific = CAPIUtilities.SubArray(buffer, (int)callInfo.dwDevSpecificOffset, (int)callInfo.dwDevSpecificSize);
				// Reached only when every assignment above completed without throwing.
				return true;
			}
			catch (Exception ex)
			{
				Debug.WriteLine(ex.Message);
				return false;
			}
		}
	
		#endregion
	}
}
