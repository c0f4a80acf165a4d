/*
 * Maps a severity resource from the taxonomy to AssertionUnsatisfiedSeverityEnum by checking the
 * runtime type of its element object.
 */
using System;
using XbrlTaxonomyNet;
using XbrlTaxonomyNet.XML.xbrl_org_2016_assertion_severity;

namespace XbrlAssertionNet;

public static class AssertionUnsatisfiedSeverityEnumExtensions {
    public static AssertionUnsatisfiedSeverityEnum fromXml(Resource param) {
        if (param!.ElementObject is error) {
            return AssertionUnsatisfiedSeverityEnum.error;
        }

        if (param!.ElementObject is ok) {
            return AssertionUnsatisfiedSeverityEnum.ok;
        }

        if (param!.ElementObject is warning) {
            return AssertionUnsatisfiedSeverityEnum.warning;
        }

        // Reached when the element object is not an error, ok or warning element.
        throw new ArgumentException();
    }
}
