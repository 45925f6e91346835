/*
 * Holds the state of a session that is not yet authenticated, in one of four kinds: prepared for
 * login, single sign-on login, after logout, or authority transfer. Each public constructor, and
 * the static factory, sets Kind together with the one field that kind uses. Each kind-specific
 * getter throws InvalidOperationException unless Kind matches. An error handler marks every
 * Json.NET deserialization error as handled, so a damaged stored state loads partly instead of
 * throwing.
 */
using System;
using QuanoLix;
using MibeNor.Model.Response;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Runtime.Serialization;

namespace PrideRen.Infrastructure;

internal class DefaultUnauthorizedSessionState
	: IUnauthorizedSessionState
{
	public string SessionID { get; } = AlfaGuid.New();

	public DefaultUnauthorizedSessionState(string returnUrl)
	{
		_returnUrl = returnUrl;
		Kind = UnauthorizedSessionStateKind.PreparedForLogin;
		_userLoginEncryptionData = new EncryptedLoginData();
		_singleSignOnSessionID = null;
	}

	/// <summary>
	/// The SSO session ID is copied from the accessor now; the accessor itself is not kept.
	/// </summary>
	public DefaultUnauthorizedSessionState(IUserSessionStateAccessor singleSignOnSessionAccessor, string returnUrl)
	{
		_returnUrl = returnUrl;
		Kind = UnauthorizedSessionStateKind.SingleSignOnLogin;
		_userLoginEncryptionData = null;
		// This should be the sessionID of the SSO session just requesting a login.
		_singleSignOnSessionID = singleSignOnSessionAccessor.SessionID;
	}

	public DefaultUnauthorizedSessionState(BaseResponseModel logoutResponse)
	{
		Kind = UnauthorizedSessionStateKind.AfterLogout;
		_logoutResponse = logoutResponse;
		_returnUrl = null;
		_singleSignOnSessionID = null;
	}

	private DefaultUnauthorizedSessionState()
	{
	}

	/// <summary>
	/// Uses the private constructor with an object initializer, so only Kind and the transferring
	/// ID are set and ReturnUrl is null.
	/// </summary>
	public static DefaultUnauthorizedSessionState CreateUnauthorizedSessionStateForSessionStateTransfer(IUserSessionStateAccessor userSessionAccessor) =>
		new DefaultUnauthorizedSessionState { Kind = UnauthorizedSessionStateKind.AuthorityTransfer, _transferringSessionID = userSessionAccessor.SessionID };

	public string? ReturnUrl => _returnUrl;

	public string? SingleSignOnSessionID
	{
		get
		{
			// Throws even in the right kind if the ID is null, so a null session ID from the
			// accessor surfaces on the first read.
			if (Kind == UnauthorizedSessionStateKind.SingleSignOnLogin && _singleSignOnSessionID is not null)
				return _singleSignOnSessionID;
			throw new InvalidOperationException("Incorrect session state for getting Single Sign On Session ID");
		}
	}

	public EncryptedLoginData UserLoginEncryptionData
	{
		get
		{
			if (Kind == UnauthorizedSessionStateKind.PreparedForLogin)
				return _userLoginEncryptionData!;
			throw new InvalidOperationException("Incorrect session state for getting user encryption data");
		}
	}

	public UnauthorizedSessionStateKind Kind { get; init; }

	public BaseResponseModel LogoutResponse
	{
		get
		{
			if (Kind == UnauthorizedSessionStateKind.AfterLogout)
				return _logoutResponse!;
			throw new InvalidOperationException("Incorrect session state for getting logout response");
		}
	}

	public string TransferringSessionID
	{
		get
		{
			if (Kind == UnauthorizedSessionStateKind.AuthorityTransfer)
				return _transferringSessionID!;
			throw new InvalidOperationException("Incorrect session state for getting transferring session ID");
		}
	}

	private readonly string? _returnUrl;

	/// <summary>
	/// Setting Handled on every error lets Json.NET skip the failing member and continue.
	/// </summary>
	[OnError]
	internal void OnError(StreamingContext context, ErrorContext errorContext) =>
		errorContext.Handled = true;

	private EncryptedLoginData? _userLoginEncryptionData;
	private BaseResponseModel? _logoutResponse;
	private readonly string? _singleSignOnSessionID;
	/// <summary>
	/// Not readonly because the static factory assigns it in an object initializer, which cannot
	/// set a readonly field.
	/// </summary>
	private string? _transferringSessionID;
}
