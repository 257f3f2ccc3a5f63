/*
 * Wraps a result as either success with its text or failure with its error message, exposed
 * through read-only properties.
 */
using System;


public class FB_APIResult {
    private bool _IsSucceeded = false;
    private string _Data = string.Empty;
    private string _Error = string.Empty;

    public FB_APIResult(FBResult result) {
        // Success depends only on Error being null, so an empty error string still counts as
        // failure; whichever of Data or Error goes unused stays empty.
        if(result.Error == null) {
            _IsSucceeded = true;
            _Data = result.Text;
        }else{
            _IsSucceeded = false;
            _Error = result.Error;
        }
    }

    public bool IsSucceeded {
        get {
            return _IsSucceeded;
        }
    }

    /// <summary>
    /// Both responce and Responce return the same stored text.
    /// </summary>
    [Obsolete("responce is deprecated, please use Responce instead.")]
    public string responce {
        get {
            return _Data;
        }
    }

    public string Responce {
        get {
            return _Data;
        }
    }

    public string Error {
        get {
            return _Error;
        }
    }
}
