/*
 * Data for locally kept notes: each book has page numbers and page note lists, and each note is a
 * long time with its text.
 */
using System.Collections.Generic;
using UnityEngine;

public class BookNote
{
    public string bookName;
    public List<int> page;
    public List<PageContentList> content;
}
public class PageContentList
{
    public List<PageContent> contentList;
}
public class PageContent
{
    public long time;
    public string noteContent;
}
