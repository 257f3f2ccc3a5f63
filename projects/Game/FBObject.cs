/*
 * Plain record of an object's id, title, type, creation time and image URLs, filled field by field
 * after construction through its setters.
 */
using System;
using System.Collections.Generic;


public class FBObject {
    public string Id = null;
    public string Title = null;
    public string Type = null;
    public DateTime CreatedTime;
    public string CreatedTimeString = null;
    public List<string> ImageUrls = new List<string>();

    public FBObject() {}

    public void SetCreatedTime(string time_string) {
        this.CreatedTimeString = time_string;
        // CreatedTimeString is stored before parsing, so if DateTime.Parse throws on a bad string
        // the raw text is kept while CreatedTime stays unchanged.
        this.CreatedTime = DateTime.Parse(time_string);    
    }

    public void AddImageUrl(string url) {
        this.ImageUrls.Add(url);
    }
}
