/*
 * Sends an email and password as a form to the server's user registration endpoint and waits for
 * the reply. A network error is only logged. Otherwise the JSON reply's status decides the
 * outcome: 0 logs a failure, and any other value fades the camera to black and loads the loading
 * scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public static class RegularLogin 
{
     public static IEnumerator  LoginPlayer(string email, string password)
     {
         WWWForm form = new WWWForm();

         form.AddField("email", email);
         form.AddField("password", password);

         // The request runs while the coroutine yields on it below.
         WWW www = new WWW("https://dev.game-server.example/speedquizz/index.php/user/register",form);

         yield return www;
         
         if (www.error != null)
             Debug.Log("ERROR:" + www.error);
         else
         { 
           JSONNode node = JSON.Parse(www.text);

            // 0, pas création 1 creation ok
            
            if (node["status"].AsInt == 0)
                //error >> le mail existe déjà
            {
                Debug.Log("Missing mail, password, account already existing or MySQL error");
                
            }
            else
            {
                Debug.Log("Account Successfully created");
                
                CameraFade fade = (CameraFade)Object.FindObjectOfType(typeof(CameraFade));
                
               
                    
                    // The one-second wait matches the fade duration, so the scene switches once
                    // the screen is black.
                    GameStatus.camFade.StartFade(Color.black, 1.0f);
                    yield return new WaitForSeconds(1.0f);
                //post connection avec loadscreen
                    Application.LoadLevel("LoadingScene");
            }
       }
 }

     }
