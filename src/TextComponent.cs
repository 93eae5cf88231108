/*
 * Draws a string as a row of sprite GameObjects under this object, one for each supported
 * character, laid out left to right. setStringValue builds a character-to-sprite-index map on
 * first use and destroys the previous digits. It then places new ones using per-character widths
 * and gaps, and can centre the row. The other methods scale, show, tint or re-material the digit
 * list it fills.
 */
using UnityEngine;
using System.Collections.Generic;

public class TextComponent : MonoBehaviour 
{
	public enum ALIGN {CENTER,LEFT, RIGHT};
	public Sprite[] numberSprites;
	public GameObject digitPrefab;
    protected List<GameObject> digits = new List<GameObject>();
	public float labelSize = 20;
	public Color color = new Color(1,1,1,1);
	private string stringValue = string.Empty;
	public ALIGN align = ALIGN.CENTER;
	private float totalSize = 0;
 
	char[] characters = {
		'0','1','2','3','4','5','6','7','8','9','A','B','C','D','E',
		'F','G','H','I','J','K','L','M','N','O','P','Q','R','S','T',
		'U','V','W','X','Y','Z','.',',','/','£','$','€','¥'
		};
		
	public struct InfoChar
	{
		public int index;
		public float size;
	}

	public Dictionary<char, InfoChar> indexes = new Dictionary<char, InfoChar>();

	public float regularGap = 2;
	public float spaceGap = 6;

	void Start()
	{

	}

	void setIndexes()
	{
		// The map is built only once, so later calls keep the first widths even if numberSprites
		// changes.
		if(indexes.Count>0)return;
		for(int i=0; i<characters.Length; i++)
		{
			InfoChar s = new InfoChar();
			s.index = i;
			s.size = 6;
			
			// A character's position in characters is its index into numberSprites. A missing or
			// null sprite slot keeps the default width of 6.
			if(i<numberSprites.Length)
			{
				if(numberSprites[i]!=null)
				{
					s.size = numberSprites[i].bounds.size.x;	
				}
			}

			indexes.Add(characters[i], s);
		}
	}
	
	public void setStringValue(string v)
	{
		setIndexes();
		stringValue = v;
		
		for(int i=0; i<digits.Count; i++)
		{
			digits[i].GetComponent<Renderer>().enabled = false;
			Destroy(digits[i]);
		}
		
		digits.Clear();
		
		totalSize = 0;
		
		float xp = 0;
		float yp = 0;
		
		int thisDigit = 0;
		
		for(int i=0; i<v.Length; i++)
		{
			// A space creates no digit and only advances by spaceGap.
			if(v[i]==' ')
			{
				xp += spaceGap;
				totalSize += spaceGap;
			}
			else 
			{
				yp = 0;
				
				// '.' is dropped 6 units and ',' 7 units below the other glyphs.
				if(v[i]=='.'){yp = -6;}
				else
				if(v[i]==','){yp = -7;}

				// Characters outside the map, such as lowercase letters, are skipped and add no
				// width.
				if(!indexes.ContainsKey(v[i]))continue;
					
				int index = indexes[v[i]].index;

				GameObject digit = Instantiate(digitPrefab);
				digit.transform.parent = gameObject.transform;
				digits.Add(digit);

				// thisDigit counts created digits, so it equals the index of the one just added.
				SpriteRenderer sr = digits[thisDigit].GetComponent<Renderer>() as SpriteRenderer;
				sr.sprite = numberSprites[index];
				sr.enabled = true;
				sr.color = color;

				digits[thisDigit].transform.localPosition = new Vector2(xp,yp);
				xp+=indexes[v[i]].size+regularGap;
				totalSize+=indexes[v[i]].size+regularGap;
                digits[thisDigit].GetComponent<SpriteRenderer>().sortingLayerID = GetComponent<SpriteRenderer>().sortingLayerID;
                digits[thisDigit].GetComponent<SpriteRenderer>().sortingOrder = GetComponent<SpriteRenderer>().sortingOrder;
				thisDigit++;
			}
		}
		
		// Removes the gap after the last glyph. For example, "12" with widths 5 and 5 sums to
		// 5+2+5+2 = 14 and is trimmed to 12. A trailing space keeps the gap.
		if (thisDigit > 0 && v[v.Length - 1] != ' ') totalSize -= regularGap;
		
		if(align == ALIGN.CENTER)
		{
			for(int i=0; i<digits.Count; i++)
			{
				// Shifts every digit left by half the total width to centre the row on this
				// object's origin. Other alignments leave the row starting at x = 0.
				digits[i].transform.localPosition = digits[i].transform.localPosition + new Vector3(-totalSize/2, 0,0);
			}
		}
        setScale(1.0f);
	}
    public void setScale(float s)
    {
        for (int i = 0; i < digits.Count ; i++)
        {
            Vector3 scale = digits[i].transform.localScale;
            scale.x = s;
            scale.y = s;
            transform.localScale = scale;
            digits[i].transform.localScale = scale;
        }
    }
    public void setScale2(float f)
    {
        Vector3 scale = transform.localScale;
        scale.x = f;
        scale.y = f;
        transform.localScale = scale;
    }
	public float getTotalSize()
	{
		return totalSize;
	}

	public int getLengthValue()
	{
		return digits.Count;
	}
	
	public int getLength()
	{
		return stringValue.Length;
	}

	public string getStringValue()
	{
		return stringValue;
	}
	
	public void setVisible(bool v)
	{
		for(int i=0; i<digits.Count; i++)
		{
			digits[i].SetActive(v);
		}
	}

    public void setTint(Color color)
    {
        for (int i = 0; i < digits.Count; i++)
        {
            digits[i].GetComponent<SpriteRenderer>().color = color;
        }
    }

    public void assignMaterial(Material material)
    {
        for (int i = 0; i < digits.Count; i++)
        {
            digits[i].GetComponent<SpriteRenderer>().material = material;
        }
    }


}
