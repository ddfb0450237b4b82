/*
 * Rewrites a string in place through a ref parameter, picking one of three treatments by which
 * marker strings it contains; the markers are fetched from ResourceStrings by number. When the
 * first marker is present, every copy of it is removed, the last two characters are cut, and the
 * rest is Base64-decoded as UTF-8. Otherwise, a second and a third marker together start one long
 * ordered chain of substring replacements. A fourth marker starts a different chain, and many of
 * its outputs are the same resource strings the first chain produces. Only one treatment runs per
 * call, and any exception ends the work and leaves text as it stood when the exception was thrown.
 */
namespace WelneLix {
    using System;
    using ResourceStore;

    public partial class MainWindow {
        /// <summary>
        /// The caller gets the result through the ref parameter and gets no return value or error
        /// signal, so it cannot tell an unchanged input from a failed rewrite. If text is null, the
        /// first IndexOf call throws, the exception is caught, and text stays null.
        /// </summary>
        private void NormalizeEncodedText(ref string text) {
            // The whole body sits in a try with an empty catch, so every exception is swallowed.
            // The Base64 branch only assigns text at its last step, so a failure there leaves the
            // input untouched. In the replacement chains each step assigns text directly, so a
            // failure partway keeps the replacements already made.
            try {
                // This marker is tested first and wins over the others: text containing it takes
                // the Base64 path even if the other markers are also present.
                if (text.IndexOf(ResourceStrings.GetString(46861), 0) >= 0) {
                    // Working on a local copy keeps the caller's text unchanged until decoding has
                    // fully succeeded.
                    string encoded = text;
                    // Replace removes every occurrence of the marker, not only a leading one, so
                    // marker copies anywhere in the string are stripped before decoding.
                    encoded = encoded.Replace(ResourceStrings.GetString(46861), "");
                    // The last two characters of what remains are dropped. For example, a
                    // 10-character remainder keeps its first 8. If fewer than 2 characters remain,
                    // the negative length makes Substring throw ArgumentOutOfRangeException, which
                    // is caught, and text is left as it was.
                    encoded = encoded.Substring(0, (encoded.Length - 2));
                    // FromBase64String throws FormatException when the remainder is not valid
                    // Base64, for instance when its length is not a multiple of four or it holds
                    // characters outside the Base64 alphabet; the catch then leaves text
                    // unchanged.
                    byte[] bytes = System.Convert.FromBase64String(encoded);
                    // Encoding.UTF8 replaces invalid byte sequences with the U+FFFD replacement
                    // character rather than throwing, so any bytes that decode successfully always
                    // produce a string here.
                    text = System.Text.Encoding.UTF8.GetString(bytes);
                }
                else {
                    // This test is reached only when the Base64 marker is absent.
                    if (text.IndexOf(ResourceStrings.GetString(41884), 0) >= 0) {
                        // Both this marker and the one tested just above must be present. If only
                        // the outer one is found, nothing changes, and the fourth-marker branch is
                        // not tried either, because it hangs off the outer else.
                        if (text.IndexOf(ResourceStrings.GetString(46882), 0) >= 0) {
                            // The marker is stripped first, so none of the later replacements can
                            // match text that includes it.
                            text = text.Replace(ResourceStrings.GetString(46882), "");
                            // Each Replace runs on the result of the one before it, and Replace
                            // swaps every non-overlapping occurrence. This makes the order
                            // meaningful: a later pattern can match text produced by an earlier
                            // replacement, and reordering steps can change the output.
                            text = text.Replace(ResourceStrings.GetString(46885), ResourceStrings.GetString(46894));
                            text = text.Replace(ResourceStrings.GetString(46897), ResourceStrings.GetString(46906));
                            text = text.Replace(ResourceStrings.GetString(46909), ResourceStrings.GetString(46918));
                            text = text.Replace(ResourceStrings.GetString(46921), ResourceStrings.GetString(46930));
                            text = text.Replace(ResourceStrings.GetString(46933), ResourceStrings.GetString(46942));
                            text = text.Replace(ResourceStrings.GetString(46945), ResourceStrings.GetString(46954));
                            text = text.Replace(ResourceStrings.GetString(46957), ResourceStrings.GetString(46966));
                            text = text.Replace(ResourceStrings.GetString(46969), ResourceStrings.GetString(46978));
                            text = text.Replace(ResourceStrings.GetString(46981), ResourceStrings.GetString(46990));
                            text = text.Replace(ResourceStrings.GetString(46993), ResourceStrings.GetString(47002));
                            text = text.Replace(ResourceStrings.GetString(47005), ResourceStrings.GetString(47014));
                            text = text.Replace(ResourceStrings.GetString(47017), ResourceStrings.GetString(47026));
                            // This step and the others that replace with an empty string delete
                            // every occurrence of their pattern.
                            text = text.Replace(ResourceStrings.GetString(47029), "");
                            text = text.Replace(ResourceStrings.GetString(47038), ResourceStrings.GetString(47047));
                            text = text.Replace(ResourceStrings.GetString(47050), ResourceStrings.GetString(47059));
                            text = text.Replace(ResourceStrings.GetString(47062), ResourceStrings.GetString(47071));
                            text = text.Replace(ResourceStrings.GetString(47074), ResourceStrings.GetString(47083));
                            text = text.Replace(ResourceStrings.GetString(47086), ResourceStrings.GetString(47095));
                            text = text.Replace(ResourceStrings.GetString(47098), ResourceStrings.GetString(47107));
                            text = text.Replace(ResourceStrings.GetString(47110), ResourceStrings.GetString(47119));
                            text = text.Replace(ResourceStrings.GetString(47122), ResourceStrings.GetString(47131));
                            text = text.Replace(ResourceStrings.GetString(47134), ResourceStrings.GetString(47143));
                            text = text.Replace(ResourceStrings.GetString(47146), ResourceStrings.GetString(47155));
                            text = text.Replace(ResourceStrings.GetString(47158), ResourceStrings.GetString(47167));
                            text = text.Replace(ResourceStrings.GetString(47170), ResourceStrings.GetString(47179));
                            // This step's output string is also the target of the fourth-marker
                            // chain, where another pattern maps onto the same value.
                            text = text.Replace(ResourceStrings.GetString(47182), ResourceStrings.GetString(47191));
                            text = text.Replace(ResourceStrings.GetString(47194), ResourceStrings.GetString(47203));
                            text = text.Replace(ResourceStrings.GetString(47206), ResourceStrings.GetString(47215));
                            text = text.Replace(ResourceStrings.GetString(47218), ResourceStrings.GetString(47227));
                            text = text.Replace(ResourceStrings.GetString(47230), ResourceStrings.GetString(47239));
                            text = text.Replace(ResourceStrings.GetString(47242), ResourceStrings.GetString(47251));
                            text = text.Replace(ResourceStrings.GetString(47254), ResourceStrings.GetString(47263));
                            text = text.Replace(ResourceStrings.GetString(47266), ResourceStrings.GetString(47275));
                            text = text.Replace(ResourceStrings.GetString(47278), ResourceStrings.GetString(47287));
                            text = text.Replace(ResourceStrings.GetString(47290), ResourceStrings.GetString(47299));
                            text = text.Replace(ResourceStrings.GetString(47302), ResourceStrings.GetString(47311));
                            text = text.Replace(ResourceStrings.GetString(47314), ResourceStrings.GetString(47323));
                            text = text.Replace(ResourceStrings.GetString(47326), ResourceStrings.GetString(47335));
                            text = text.Replace(ResourceStrings.GetString(47338), ResourceStrings.GetString(47347));
                            text = text.Replace(ResourceStrings.GetString(47350), ResourceStrings.GetString(47359));
                            text = text.Replace(ResourceStrings.GetString(47362), ResourceStrings.GetString(47371));
                            text = text.Replace(ResourceStrings.GetString(47374), ResourceStrings.GetString(47383));
                            text = text.Replace(ResourceStrings.GetString(47386), ResourceStrings.GetString(47395));
                            text = text.Replace(ResourceStrings.GetString(47398), ResourceStrings.GetString(47407));
                            text = text.Replace(ResourceStrings.GetString(47410), ResourceStrings.GetString(47419));
                            text = text.Replace(ResourceStrings.GetString(47422), ResourceStrings.GetString(47431));
                            text = text.Replace(ResourceStrings.GetString(47434), ResourceStrings.GetString(47443));
                            text = text.Replace(ResourceStrings.GetString(47446), ResourceStrings.GetString(47455));
                            // From here to the end of this chain, many replacement values are the
                            // same resource entries that the fourth-marker chain maps its own
                            // patterns onto. This step's value, for example, is also the output of
                            // the second step of that chain. Changing one of these entries changes
                            // the output of both chains.
                            text = text.Replace(ResourceStrings.GetString(47458), ResourceStrings.GetString(47467));
                            text = text.Replace(ResourceStrings.GetString(47470), ResourceStrings.GetString(47479));
                            text = text.Replace(ResourceStrings.GetString(47482), ResourceStrings.GetString(47491));
                            text = text.Replace(ResourceStrings.GetString(47494), ResourceStrings.GetString(47503));
                            text = text.Replace(ResourceStrings.GetString(47506), ResourceStrings.GetString(47515));
                            text = text.Replace(ResourceStrings.GetString(47518), ResourceStrings.GetString(47527));
                            // This is a deletion in the middle of the chain, so the steps after it
                            // see the text without this pattern.
                            text = text.Replace(ResourceStrings.GetString(47530), "");
                            text = text.Replace(ResourceStrings.GetString(47539), ResourceStrings.GetString(47548));
                            text = text.Replace(ResourceStrings.GetString(47551), ResourceStrings.GetString(47560));
                            text = text.Replace(ResourceStrings.GetString(47563), ResourceStrings.GetString(47572));
                            text = text.Replace(ResourceStrings.GetString(47575), ResourceStrings.GetString(47584));
                            text = text.Replace(ResourceStrings.GetString(47587), ResourceStrings.GetString(47596));
                            text = text.Replace(ResourceStrings.GetString(47599), ResourceStrings.GetString(47608));
                            text = text.Replace(ResourceStrings.GetString(47611), ResourceStrings.GetString(47620));
                            text = text.Replace(ResourceStrings.GetString(47623), ResourceStrings.GetString(47632));
                            text = text.Replace(ResourceStrings.GetString(47635), ResourceStrings.GetString(47644));
                            text = text.Replace(ResourceStrings.GetString(47647), ResourceStrings.GetString(47656));
                            text = text.Replace(ResourceStrings.GetString(47659), ResourceStrings.GetString(47668));
                            text = text.Replace(ResourceStrings.GetString(47671), ResourceStrings.GetString(47680));
                            text = text.Replace(ResourceStrings.GetString(47683), ResourceStrings.GetString(47692));
                            text = text.Replace(ResourceStrings.GetString(47695), ResourceStrings.GetString(47704));
                            text = text.Replace(ResourceStrings.GetString(47707), ResourceStrings.GetString(47716));
                            text = text.Replace(ResourceStrings.GetString(47719), ResourceStrings.GetString(47728));
                            text = text.Replace(ResourceStrings.GetString(47731), ResourceStrings.GetString(47740));
                            text = text.Replace(ResourceStrings.GetString(47743), ResourceStrings.GetString(47752));
                            text = text.Replace(ResourceStrings.GetString(47755), ResourceStrings.GetString(47764));
                            text = text.Replace(ResourceStrings.GetString(47767), ResourceStrings.GetString(47776));
                            text = text.Replace(ResourceStrings.GetString(47779), ResourceStrings.GetString(47788));
                            text = text.Replace(ResourceStrings.GetString(47791), ResourceStrings.GetString(47800));
                            text = text.Replace(ResourceStrings.GetString(47803), ResourceStrings.GetString(47812));
                            text = text.Replace(ResourceStrings.GetString(47815), ResourceStrings.GetString(47824));
                            text = text.Replace(ResourceStrings.GetString(47827), ResourceStrings.GetString(47836));
                            text = text.Replace(ResourceStrings.GetString(47839), ResourceStrings.GetString(47848));
                            text = text.Replace(ResourceStrings.GetString(47851), ResourceStrings.GetString(47860));
                            text = text.Replace(ResourceStrings.GetString(47863), ResourceStrings.GetString(47872));
                            text = text.Replace(ResourceStrings.GetString(47875), ResourceStrings.GetString(47884));
                            text = text.Replace(ResourceStrings.GetString(47887), ResourceStrings.GetString(47896));
                            text = text.Replace(ResourceStrings.GetString(47899), ResourceStrings.GetString(47908));
                            text = text.Replace(ResourceStrings.GetString(47911), ResourceStrings.GetString(47920));
                            text = text.Replace(ResourceStrings.GetString(47923), ResourceStrings.GetString(47932));
                            text = text.Replace(ResourceStrings.GetString(47935), ResourceStrings.GetString(47944));
                            text = text.Replace(ResourceStrings.GetString(47947), ResourceStrings.GetString(47956));
                            text = text.Replace(ResourceStrings.GetString(47959), ResourceStrings.GetString(47968));
                            text = text.Replace(ResourceStrings.GetString(47971), ResourceStrings.GetString(47980));
                            text = text.Replace(ResourceStrings.GetString(47983), ResourceStrings.GetString(47992));
                            text = text.Replace(ResourceStrings.GetString(47995), ResourceStrings.GetString(48004));
                            // This step's output is shared with the other chain, which also maps a
                            // pattern onto it.
                            text = text.Replace(ResourceStrings.GetString(48007), ResourceStrings.GetString(48016));
                            // The two deletions close out the chain. The second removes an entry
                            // that the fourth-marker chain produces as a replacement value, so
                            // text produced by that chain would lose it if it were later passed
                            // through this branch.
                            text = text.Replace(ResourceStrings.GetString(48019), "");
                            text = text.Replace(ResourceStrings.GetString(48038), "");
                            // As the final step, this replacement sees the text after every
                            // earlier step. The entry it looks for is one that the fourth-marker
                            // chain produces as output.
                            text = text.Replace(ResourceStrings.GetString(5798), ResourceStrings.GetString(22471));
                        }
                    }
                    else {
                        // This branch runs when the marker is found anywhere in the text,
                        // the very start included.
                        if (text.IndexOf(ResourceStrings.GetString(27371), 0) >= 0) {
                            // This chain runs in the same order-dependent way as the first one.
                            // Its first output is the entry that the first chain deletes, and the
                            // other chain is never applied in the same call, so that entry stays
                            // in the result here.
                            text = text.Replace(ResourceStrings.GetString(48041), ResourceStrings.GetString(48038));
                            text = text.Replace(ResourceStrings.GetString(48052), ResourceStrings.GetString(47467));
                            text = text.Replace(ResourceStrings.GetString(48063), ResourceStrings.GetString(47479));
                            text = text.Replace(ResourceStrings.GetString(48074), ResourceStrings.GetString(47491));
                            text = text.Replace(ResourceStrings.GetString(48085), ResourceStrings.GetString(47503));
                            text = text.Replace(ResourceStrings.GetString(48096), ResourceStrings.GetString(47515));
                            text = text.Replace(ResourceStrings.GetString(48107), ResourceStrings.GetString(47527));
                            text = text.Replace(ResourceStrings.GetString(48118), ResourceStrings.GetString(47548));
                            text = text.Replace(ResourceStrings.GetString(48129), ResourceStrings.GetString(47560));
                            text = text.Replace(ResourceStrings.GetString(48140), ResourceStrings.GetString(47572));
                            text = text.Replace(ResourceStrings.GetString(48151), ResourceStrings.GetString(47584));
                            text = text.Replace(ResourceStrings.GetString(48162), ResourceStrings.GetString(47596));
                            // This deletion falls between replacements whose values match, step
                            // for step, those of the first chain.
                            text = text.Replace(ResourceStrings.GetString(48173), "");
                            text = text.Replace(ResourceStrings.GetString(48184), ResourceStrings.GetString(47644));
                            text = text.Replace(ResourceStrings.GetString(48195), ResourceStrings.GetString(47656));
                            text = text.Replace(ResourceStrings.GetString(48206), ResourceStrings.GetString(47668));
                            text = text.Replace(ResourceStrings.GetString(48217), ResourceStrings.GetString(47680));
                            text = text.Replace(ResourceStrings.GetString(48228), ResourceStrings.GetString(47692));
                            text = text.Replace(ResourceStrings.GetString(48239), ResourceStrings.GetString(47704));
                            text = text.Replace(ResourceStrings.GetString(48250), "");
                            text = text.Replace(ResourceStrings.GetString(48261), ResourceStrings.GetString(47728));
                            text = text.Replace(ResourceStrings.GetString(48272), ResourceStrings.GetString(47740));
                            text = text.Replace(ResourceStrings.GetString(48283), ResourceStrings.GetString(47752));
                            text = text.Replace(ResourceStrings.GetString(48294), ResourceStrings.GetString(47764));
                            text = text.Replace(ResourceStrings.GetString(48305), ResourceStrings.GetString(47776));
                            text = text.Replace(ResourceStrings.GetString(48316), ResourceStrings.GetString(47788));
                            text = text.Replace(ResourceStrings.GetString(48327), ResourceStrings.GetString(47800));
                            text = text.Replace(ResourceStrings.GetString(48338), ResourceStrings.GetString(47812));
                            text = text.Replace(ResourceStrings.GetString(48349), ResourceStrings.GetString(47824));
                            // This step maps onto the same value as the chain's first step, so two
                            // different patterns end up as one output string.
                            text = text.Replace(ResourceStrings.GetString(48360), ResourceStrings.GetString(48038));
                            text = text.Replace(ResourceStrings.GetString(48371), ResourceStrings.GetString(47848));
                            text = text.Replace(ResourceStrings.GetString(48382), ResourceStrings.GetString(47860));
                            text = text.Replace(ResourceStrings.GetString(48393), ResourceStrings.GetString(47872));
                            text = text.Replace(ResourceStrings.GetString(48404), ResourceStrings.GetString(47884));
                            text = text.Replace(ResourceStrings.GetString(48415), ResourceStrings.GetString(47896));
                            text = text.Replace(ResourceStrings.GetString(48426), ResourceStrings.GetString(47908));
                            text = text.Replace(ResourceStrings.GetString(48437), "");
                            text = text.Replace(ResourceStrings.GetString(48448), ResourceStrings.GetString(47932));
                            text = text.Replace(ResourceStrings.GetString(48459), ResourceStrings.GetString(47944));
                            text = text.Replace(ResourceStrings.GetString(48470), ResourceStrings.GetString(47956));
                            text = text.Replace(ResourceStrings.GetString(48481), ResourceStrings.GetString(47968));
                            text = text.Replace(ResourceStrings.GetString(48492), ResourceStrings.GetString(47980));
                            // This step gives the same value as the last non-deleting step of the
                            // first chain's main run.
                            text = text.Replace(ResourceStrings.GetString(48503), ResourceStrings.GetString(48016));
                            // This run of deletions only removes text. Because it comes after the
                            // mappings above, it cannot remove anything those mappings created
                            // unless their output contains one of these patterns.
                            text = text.Replace(ResourceStrings.GetString(48514), "");
                            text = text.Replace(ResourceStrings.GetString(48525), "");
                            text = text.Replace(ResourceStrings.GetString(48536), "");
                            text = text.Replace(ResourceStrings.GetString(48547), "");
                            text = text.Replace(ResourceStrings.GetString(48558), "");
                            text = text.Replace(ResourceStrings.GetString(48569), "");
                            text = text.Replace(ResourceStrings.GetString(48580), "");
                            // This step maps onto a value that the first chain also produces, near
                            // its start.
                            text = text.Replace(ResourceStrings.GetString(48591), ResourceStrings.GetString(47002));
                            text = text.Replace(ResourceStrings.GetString(48602), "");
                            text = text.Replace(ResourceStrings.GetString(48613), "");
                            // The replacement value here is a resource entry that no other step in
                            // the method uses.
                            text = text.Replace(ResourceStrings.GetString(48624), ResourceStrings.GetString(22468));
                            text = text.Replace(ResourceStrings.GetString(48635), "");
                            text = text.Replace(ResourceStrings.GetString(48646), "");
                            text = text.Replace(ResourceStrings.GetString(48657), "");
                            text = text.Replace(ResourceStrings.GetString(48668), "");
                            text = text.Replace(ResourceStrings.GetString(48679), "");
                            text = text.Replace(ResourceStrings.GetString(48690), "");
                            text = text.Replace(ResourceStrings.GetString(48701), "");
                            text = text.Replace(ResourceStrings.GetString(48712), "");
                            text = text.Replace(ResourceStrings.GetString(48723), "");
                            // This step shares its output with the first chain, where it is a
                            // replacement value partway through.
                            text = text.Replace(ResourceStrings.GetString(48734), ResourceStrings.GetString(47191));
                            text = text.Replace(ResourceStrings.GetString(48745), "");
                            text = text.Replace(ResourceStrings.GetString(48756), "");
                            text = text.Replace(ResourceStrings.GetString(48767), "");
                            // From here the outputs are mostly entries outside the first chain's
                            // value set, and several are numbers that are used elsewhere in the
                            // method.
                            text = text.Replace(ResourceStrings.GetString(48778), ResourceStrings.GetString(48789));
                            text = text.Replace(ResourceStrings.GetString(48792), ResourceStrings.GetString(3190));
                            text = text.Replace(ResourceStrings.GetString(48803), ResourceStrings.GetString(48814));
                            text = text.Replace(ResourceStrings.GetString(48817), ResourceStrings.GetString(48828));
                            // The output here is the exact entry that the first chain's final step
                            // looks for. That step does not run in this call, because the branches
                            // are exclusive.
                            text = text.Replace(ResourceStrings.GetString(48831), ResourceStrings.GetString(5798));
                            text = text.Replace(ResourceStrings.GetString(48842), ResourceStrings.GetString(48853));
                            text = text.Replace(ResourceStrings.GetString(48858), ResourceStrings.GetString(48869));
                            text = text.Replace(ResourceStrings.GetString(48872), ResourceStrings.GetString(27159));
                            text = text.Replace(ResourceStrings.GetString(48883), ResourceStrings.GetString(48894));
                            text = text.Replace(ResourceStrings.GetString(48897), ResourceStrings.GetString(48908));
                            text = text.Replace(ResourceStrings.GetString(48911), ResourceStrings.GetString(48922));
                            // This step writes the same entry whose presence selected this branch.
                            // The branch test has already run, so the new text does not trigger
                            // anything further in this call.
                            text = text.Replace(ResourceStrings.GetString(48925), ResourceStrings.GetString(27371));
                            text = text.Replace(ResourceStrings.GetString(48936), ResourceStrings.GetString(29727));
                            text = text.Replace(ResourceStrings.GetString(48947), ResourceStrings.GetString(27165));
                            text = text.Replace(ResourceStrings.GetString(48958), ResourceStrings.GetString(27471));
                            // The output is the entry the first chain treats as a marker and
                            // strips at its start. It is left in place here, because the method
                            // makes only one pass and does not go back through its branch tests.
                            text = text.Replace(ResourceStrings.GetString(48969), ResourceStrings.GetString(46882));
                            text = text.Replace(ResourceStrings.GetString(48980), ResourceStrings.GetString(27318));
                            text = text.Replace(ResourceStrings.GetString(48991), ResourceStrings.GetString(49002));
                            text = text.Replace(ResourceStrings.GetString(49005), ResourceStrings.GetString(49016));
                            text = text.Replace(ResourceStrings.GetString(49019), ResourceStrings.GetString(49030));
                            // The closing deletion runs on the fully rewritten text, so it also
                            // removes any occurrences that earlier replacements in this chain
                            // produced.
                            text = text.Replace(ResourceStrings.GetString(49033), "");
                        }
                    }
                }
            }
            catch {
            }
        }
    }
}
