/*
 * Offers a list of named documents. A first Interact with no sub-item chosen adds one sub-item per
 * document, and a later call with a chosen index opens that document's URL.
 */
using System;
using UnityEngine;

[Serializable]
public class DocumentationDoc
{
    public String Name;
    public String URL;
}

public class Documentation : Interaction
{
    public DocumentationDoc[] Documents;

    public override void Interact(Interactor I)
    {
        if (I.ActiveSubItem == -1)
        {
            foreach (DocumentationDoc doc in Documents)
            {
                I.Subs.Add(new InteractionSubItem(doc.Name));
            }
        }
        else
        {
            Application.OpenURL(Documents[I.ActiveSubItem].URL);
        }
    }
}
