/*
 * Carries the outcome of an app request as plain fields, defaulting to failure with an empty
 * recipient list.
 */
using System.Collections.Generic;

public class FBAppRequestResult {
    public FBResult Result = null;
    public bool IsSucceeded = false;
    public string ReuqestId = string.Empty;
    public List<string> Recipients = new List<string>();

    public FBAppRequestResult() {}

}
