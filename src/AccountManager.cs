/*
 * Sends account requests to two HTTP services as coroutines. CreateUser posts a JSON user record
 * to the game service and logs the status, message and body. Login wraps LoginRoutine in a
 * RetroRoutine hosted on the singleton instance, so a caller can wait for the HTTP.Response. Both
 * routines read the URIs and client ID from the singleton instance, so it must exist before either
 * one runs. Each routine polls the request once per frame by yielding null until isDone is set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PelviVio;

public class AccountManager : Singleton<AccountManager> 
{
    /// <summary>
    /// Base address for the token request. LoginRoutine appends its method path to it directly,
    /// with no separator handling.
    /// </summary>
    [SerializeField] private string     authenticationURI   = "https://auth-service-test.example/";
    [SerializeField] private string     gameURI             = "https://game-api-test.example/";
    [SerializeField] private string     clientID            = "YOUR_CLIENT_ID";
    private string                      activeAuthenticationToken;

    public enum                         StatusCodes
    {
        Success    = 200,                  //Your request was completed in a responsive manner | security credentials are correct and in good standing
    }

    public static IEnumerator CreateUser()
    {
        Debug.Log("Starting create user attempt");
                
        string methodName               = "users";
        string username                 = "newuser2";

        HTTP.Request createUserRequest  = new HTTP.Request("POST", Singleton<AccountManager>.Instance.gameURI + methodName);        
        // The JSON is built by hand, and the username is reused as the local part of the email
        // address.
        createUserRequest.Text          = "{\"username\": \"" + username + "\", \"email\": \"" + username + "@mail.example\",\"password\": \"YOUR_PASSWORD\"}";
        createUserRequest.headers.Add("Content-Type", "application/json");
        createUserRequest.Send();

        // No timeout is applied, so the coroutine keeps yielding for as long as the request stays
        // pending.
        while(!createUserRequest.isDone) 
        { 
            yield return null;
        }

        Debug.Log("Done");
        Debug.Log("Result: " + createUserRequest.response.status + "|" + createUserRequest.response.message);
        Debug.Log("Message: " + createUserRequest.response.Text);

        yield return null;
    }

    public static RetroRoutine<HTTP.Response> Login(string username, string password)
    {
        // The RetroRoutine is typed to HTTP.Response because that is the last value LoginRoutine
        // yields.
        return RetroRoutine<HTTP.Response>.StartResult(Singleton<AccountManager>.Instance, LoginRoutine(username, password));
    }

    private static IEnumerator LoginRoutine(string username, string password)
    {
        Debug.Log("Starting login attempt");

        string methodName               = "/oauth/token";
        // These are the fields of an OAuth password grant. They are serialized with ToString when
        // the request body is set below.
        JsonObject    loginBody     = new JsonObject();
        loginBody.Add("grant_type", "password");
        loginBody.Add("client_id", Singleton<AccountManager>.Instance.clientID);
        loginBody.Add("client_secret", "YOUR_CLIENT_SECRET");
        loginBody.Add("username", username);
        loginBody.Add("password", password);

        HTTP.Request loginRequest       = new HTTP.Request("POST", Singleton<AccountManager>.Instance.authenticationURI + methodName);        
        loginRequest.headers.Add("Content-Type", "application/json");
        loginRequest.Text               = loginBody.ToString();
        loginRequest.Send();

        while(!loginRequest.isDone) 
        { 
            yield return null;
        }

        Debug.Log("Result: " + loginRequest.response.status + "|" + loginRequest.response.message);

        // An iterator can't return a value, so the response is handed out as the routine's final
        // yielded item.
        yield return loginRequest.response;
    }
}
