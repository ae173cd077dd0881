/*
 * Defines the base save record; each save gets a metadata object in its constructor, which the
 * menu reads for sorting, naming and dates.
 */
using System;
using UnityEngine;

namespace Galnefen.SaveSystem {
	[System.Serializable]
	public class VoSaveMetadata {
		public VoGame         game               ;
		public string         saveId             ;
		public string         lineageId          ;
		public string         overwriteId        ;
		/// <summary>
		/// saveSystemVersion and numericDatetime start at -1, so a save with an unset
		/// numericDatetime sorts after any save with a positive one.
		/// </summary>
		public int            saveSystemVersion  = -1;
		public int            saveCount          ;
		public string         datetime           ;
		public long           numericDatetime    = -1;
		public string         buildVersion       ;
		public string         appVersion         ;
		public string         name               ;
		public string         nameLocalizationKey;
		public string         snapshot           ;
	}

	[System.Serializable]
	public class VoSave {
		public VoSaveMetadata metadata;

		public VoSave () {
			metadata = new VoSaveMetadata();
		}
	}
}
