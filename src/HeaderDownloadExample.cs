/*
 * When the component starts, sends a HEAD request for a single image and logs the response's Date
 * header, both as received and in UTC, along with whether that time is earlier than now. Network
 * and HTTP errors are logged instead.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

public class HeaderDownloadExample : MonoBehaviour
{
    // Start is called before the first frame update
    IEnumerator Start()
    {
        UnityWebRequest www = new UnityWebRequest("https://cdn.example/what_is_new_xboxone.jpg");

        // HEAD asks only for headers, so no image body is downloaded.
        www.method = "HEAD";
        
        yield return www.SendWebRequest();
        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            string dateCreated = www.GetResponseHeader("Date");

            if (!string.IsNullOrEmpty(dateCreated))
            {
                Debug.Log(dateCreated);
                // DateTime.Parse throws on text it cannot read, which ends the coroutine.
                System.DateTime dDate = System.DateTime.Parse(dateCreated);
                Debug.Log(dDate.ToUniversalTime());

                if(dDate.ToUniversalTime() < System.DateTime.Now.ToUniversalTime())
                {
                    Debug.Log("Before!");
                }

                if (dDate.ToUniversalTime() == dDate.ToUniversalTime())
                {
                    Debug.Log("Same!");
                }
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
