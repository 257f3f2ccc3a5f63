/*
 * Defines two string constants naming the post-succeeded and post-failed events.
 */
using UnityEngine;

public class InstagramEvents
{
    public const string POST_SUCCEEDED  = "post_succeeded";
    public const string POST_FAILED = "post_failed";
}
